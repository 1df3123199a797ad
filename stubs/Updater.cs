// Stand-in for the Moxy update service: the latest version is the one written in the file "update" beside the machine settings.
using System;
using System.IO;

namespace Teltavel.Moxy.Viewer
{
	public static class Updater
	{
		public static string CheckLatestVersion()
		{
			var file = Path.Combine(Path.GetDirectoryName(ViewerConfig.MachineConfigPath), "update");
			var latest = File.Exists(file) ? File.ReadAllText(file).Trim() : null;
			return latest != null && Version.Parse(latest) > Version.Parse(Globals.ApplicationProductVersion) ? latest : null;
		}
	}
}
