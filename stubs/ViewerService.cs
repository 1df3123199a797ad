// Stand-in for Windows' service manager: it keeps only whether the Moxy viewer service is installed and running.
namespace Teltavel.Moxy.Viewer
{
	public static class ViewerService
	{
		public static bool IsInstalled { get; private set; }

		public static bool IsRunning { get; private set; }

		public static void Install()
			=> IsInstalled = true;

		public static void Uninstall()
			=> IsInstalled = false;

		/// <summary>
		/// Runs even when not installed, unlike Windows, which cannot start a service that does not
		/// exist.
		/// </summary>
		public static void Start()
			=> IsRunning = true;

		public static void Stop()
			=> IsRunning = false;
	}
}
