/*
 * Boots the desktop app once Avalonia has loaded its XAML: it applies the saved log level, starts
 * the engine, makes the main window, ends the app when that window closes and stops the engine on
 * exit. The menu handlers reuse that window.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using NLog;

namespace Teltavel.Moxy.Viewer
{
	public class App : Application
	{
		public override void Initialize()
			=> AvaloniaXamlLoader.Load(this);

		public override void OnFrameworkInitializationCompleted()
		{
			if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
			{
				// Runs first, so Logging's file setup is in place before Start writes its first
				// message.
				Logging.Level = LogLevel.FromOrdinal(ViewerConfig.LogLevel);
				MainApplication.Start();
				desktop.MainWindow = Globals.MainWindow = new MainWindow();
				desktop.ShutdownMode = ShutdownMode.OnMainWindowClose;
				desktop.Exit += (sender, e) => MainApplication.Stop();
			}
			base.OnFrameworkInitializationCompleted();
		}

		private void SettingsMenuItem_Click(object sender, EventArgs e)
			=> Globals.MainWindow.Show();

		private void ExitMenuItem_Click(object sender, EventArgs e)
			=> Globals.MainWindow.Close();
	}
}
