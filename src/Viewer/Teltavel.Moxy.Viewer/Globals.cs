/*
 * Process-wide state and helpers shared by the windows: version and privilege facts, the main and
 * status window references, a shutdown flag and a way to run code on the UI thread.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace Teltavel.Moxy.Viewer
{
	public static class Globals
	{
		public static bool Is64Bit
			=> Environment.Is64BitProcess;

		public static string ApplicationProductVersion
			=> typeof(Globals).Assembly.GetName().Version.ToString(3);

		public static bool IsAdministrator
			=> Environment.IsPrivilegedProcess;

		public static bool IsShuttingDown { get; set; }

		public static MainWindow MainWindow { get; set; }

		public static StatusWindow StatusWindow { get; set; }

		/// <summary>
		/// Runs inline on the UI thread, else posts without waiting, so the action may finish after
		/// this returns.
		/// </summary>
		public static void ExecuteOnGuiThread(Action action)
		{
			if (Dispatcher.UIThread.CheckAccess())
				action();
			else
				Dispatcher.UIThread.Post(action);
		}

		public static void ShowMessageBox(string title, string text)
			=> ExecuteOnGuiThread(() => new Window
			{
				Title = title,
				Width = 400,
				SizeToContent = SizeToContent.Height,
				Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(16) }
			}.Show());
	}
}
