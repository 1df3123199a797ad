/*
 * Keeps settings as JSON in two files, one shared by the machine and one per user, each property
 * stored under its own name through CallerMemberName. Every get reads the file again and every set
 * rewrites it while keeping the other keys.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace Teltavel.Moxy.Viewer
{
	public static class ViewerConfig
	{
		public static string MachineConfigPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Moxy", "viewer.json");

		public static string UserConfigPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Moxy", "viewer.json");

		public static bool IsRunningAsService
		{
			get => Read(MachineConfigPath, false);
			set => Write(MachineConfigPath, value);
		}

		public static int LogLevel
		{
			get => Read(MachineConfigPath, NLog.LogLevel.Info.Ordinal);
			set => Write(MachineConfigPath, value);
		}

		public static int KernelBufferSize
		{
			get => Read(MachineConfigPath, 65536);
			set => Write(MachineConfigPath, value);
		}

		/// <summary>
		/// No setter, so it changes only by editing the machine file.
		/// </summary>
		public static int Port
			=> Read(MachineConfigPath, 5950);

		public static bool IsStatusWindowVisible
		{
			get => Read(UserConfigPath, false);
			set => Write(UserConfigPath, value);
		}

		/// <summary>
		/// A missing file or key gives the default; an existing file that isn't a JSON object makes
		/// Parse throw instead.
		/// </summary>
		private static T Read<T>(string path, T defaultValue, [CallerMemberName] string name = null)
			=> File.Exists(path) && JObject.Parse(File.ReadAllText(path)).TryGetValue(name, out var value) ? value.ToObject<T>() : defaultValue;

		private static void Write<T>(string path, T value, [CallerMemberName] string name = null)
		{
			var config = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
			config[name] = JToken.FromObject(value);
			// The folder may not exist yet on the first save.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, config.ToString());
		}
	}
}
