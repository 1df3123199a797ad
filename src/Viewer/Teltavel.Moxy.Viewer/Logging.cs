/*
 * Sends every NLog logger to a file beside the user settings (viewer.json gives viewer.log) and
 * exposes the global threshold.
 */
using System.IO;
using NLog;

namespace Teltavel.Moxy.Viewer
{
	public static class Logging
	{
		static Logging()
			=> LogManager.Setup().LoadConfiguration(builder => builder.ForLogger().WriteToFile(Path.ChangeExtension(ViewerConfig.UserConfigPath, "log")));

		public static LogLevel Level
		{
			get => LogManager.GlobalThreshold;
			set => LogManager.GlobalThreshold = value;
		}
	}
}
