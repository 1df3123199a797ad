/*
 * Drives the viewer headless through its view model, tray menu and windows, then checks the config
 * files, the service flags, the log threshold and whether the engine's port accepts connections.
 * Before each app build, state is reset and a desktop lifetime is installed, so App starts the
 * engine and main window as it does at run time.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using NLog;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(Teltavel.Moxy.Viewer.Tests.ViewerTests))]

namespace Teltavel.Moxy.Viewer.Tests
{
	public class ViewerTests
	{
		public static AppBuilder BuildAvaloniaApp()
			=> Program.BuildAvaloniaApp().UseHeadless(new AvaloniaHeadlessPlatformOptions()).AfterPlatformServicesSetup(builder =>
			{
				// Frees any port an earlier engine still holds before App starts it again, and
				// clears globals an earlier test left.
				MainApplication.Stop();
				Globals.IsShuttingDown = false;
				Globals.StatusWindow = null;
				// A fresh empty folder means every setting starts at its default.
				var folder = Directory.CreateTempSubdirectory().FullName;
				ViewerConfig.MachineConfigPath = Path.Combine(folder, "machine.json");
				ViewerConfig.UserConfigPath = Path.Combine(folder, "user.json");
				var desktop = new ClassicDesktopStyleApplicationLifetime();
				// Reflection runs the lifetime's non-public BeforeInit and stores it in the
				// builder's private _lifetime field, so App takes its desktop branch; both names
				// depend on Avalonia internals.
				desktop.GetType().GetMethod("BeforeInit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(desktop, null);
				typeof(AppBuilder).GetField("_lifetime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(builder, desktop);
			});

		private static IClassicDesktopStyleApplicationLifetime Desktop
			=> (IClassicDesktopStyleApplicationLifetime)Application.Current.ApplicationLifetime;

		private static MainWindowViewModel ShowMainWindow()
		{
			Desktop.MainWindow.Show();
			return Globals.MainWindow.ViewModel;
		}

		// The status box's timer keeps the dispatcher busy: waits are bounded, and Exit ends it
		private static void WaitFor(Func<bool> condition)
		{
			// At most 100 rounds of 20 ms, about two seconds, after which the condition must hold.
			for (var i = 0; i < 100 && !condition(); i++)
				Dispatcher.UIThread.MainLoop(new CancellationTokenSource(20).Token);
			Assert.True(condition());
		}

		private static void Apply(MainWindowViewModel viewModel, string runningMode)
		{
			viewModel.SelectedRunningMode = runningMode;
			viewModel.ApplyButtonCommand.Execute(null);
			// Applying finishes later, so this waits until the view model is enabled and no longer
			// marked updated.
			WaitFor(() => viewModel.IsEnabled && !viewModel.IsUpdated);
		}

		/// <summary>
		/// Raises the click on the one item with that header in the first tray icon's menu, as a
		/// user would; Single fails on zero or several matches.
		/// </summary>
		private static void ClickTrayMenu(string header)
			=> ((INativeMenuItemExporterEventsImplBridge)TrayIcon.GetIcons(Application.Current)[0].Menu.Items.OfType<NativeMenuItem>().Single(item => item.Header == header)).RaiseClicked();

		[AvaloniaFact]
		public void SettingsWindowOpensWithTitleAndSettings()
		{
			var viewModel = ShowMainWindow();
			// With no config files the defaults are Application mode, Info and 65536.
			Assert.Equal("MoxyViewer (64 bit) v1.0.0", Globals.MainWindow.Title);
			Assert.Equal(("Application", "Info", 65536), (viewModel.SelectedRunningMode, viewModel.SelectedLogLevel, viewModel.SelectedKernelBufferSize));
			Assert.True(viewModel.IsEditable && !viewModel.IsReadonly);
		}

		[AvaloniaFact]
		public void ApplySavesLogLevelAndBufferSize()
		{
			var viewModel = ShowMainWindow();
			viewModel.SelectedLogLevel = "Debug";
			viewModel.SelectedKernelBufferSize = 16384;
			// Apply becomes possible only once the change registers.
			WaitFor(() => viewModel.ApplyButtonCommand.CanExecute(null));
			Apply(viewModel, "Application");
			// Both the saved ordinal and the live NLog threshold must change.
			Assert.Equal((LogLevel.Debug.Ordinal, 16384, LogLevel.Debug), (ViewerConfig.LogLevel, ViewerConfig.KernelBufferSize, Logging.Level));
			WaitFor(() => !viewModel.ApplyButtonCommand.CanExecute(null));
		}

		[AvaloniaFact]
		public void OkAppliesCancelDiscardsAndTrayShowsAndExits()
		{
			var viewModel = ShowMainWindow();
			viewModel.SelectedKernelBufferSize = 8192;
			viewModel.OkButtonCommand.Execute(null);
			WaitFor(() => !Globals.MainWindow.IsVisible && ViewerConfig.KernelBufferSize == 8192);

			ClickTrayMenu("Settings");
			Assert.True(Globals.MainWindow.IsVisible);
			viewModel.SelectedKernelBufferSize = 32768;
			// Cancel drops the unsaved 32768 and restores the 8192 saved by OK.
			viewModel.CancelButtonCommand.Execute(null);
			Assert.False(Globals.MainWindow.IsVisible);
			Assert.Equal(8192, viewModel.SelectedKernelBufferSize);

			ClickTrayMenu("Exit");
			Assert.Empty(Desktop.Windows);
			// After Exit the engine's port must refuse connections.
			Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", ViewerConfig.Port));
		}

		[AvaloniaFact]
		public void SwitchingRunningModeMovesTheViewerUnlessAnUpdateWaits()
		{
			var viewModel = ShowMainWindow();
			Apply(viewModel, "Service");
			Assert.True(ViewerConfig.IsRunningAsService && ViewerService.IsInstalled && ViewerService.IsRunning);
			Apply(viewModel, "Application");
			Assert.False(ViewerConfig.IsRunningAsService || ViewerService.IsInstalled || ViewerService.IsRunning);
			new TcpClient("127.0.0.1", ViewerConfig.Port).Dispose();

			// A version newer than 1.0.0 in this file means an update waits, so the switch to
			// Service must be refused with an error window.
			File.WriteAllText(Path.Combine(Path.GetDirectoryName(ViewerConfig.MachineConfigPath), "update"), "1.0.1");
			Apply(viewModel, "Service");
			Assert.False(ViewerService.IsInstalled || viewModel.SelectedRunningMode == "Service");
			WaitFor(() => Desktop.Windows.Any(window => window.Title == "Moxy Error"));
		}

		[AvaloniaFact]
		public void ConnectionStatusBoxFollowsTheChoice()
		{
			var viewModel = ShowMainWindow();
			viewModel.IsConnectionStatusShown = true;
			// Showing the box takes effect at once and survives Cancel.
			viewModel.CancelButtonCommand.Execute(null);
			var statusWindow = Assert.Single(Desktop.Windows.OfType<StatusWindow>());
			// Expected at the top centre of the primary screen.
			Assert.Equal(new PixelPoint((int)(statusWindow.Screens.Primary.Bounds.Center.X - statusWindow.Width / 2), 0), statusWindow.Position);
			Assert.True(ViewerConfig.IsStatusWindowVisible);

			viewModel.IsConnectionStatusShown = false;
			Assert.Empty(Desktop.Windows.OfType<StatusWindow>());
			Assert.False(ViewerConfig.IsStatusWindowVisible);

			viewModel.IsConnectionStatusShown = true;
			// Closing the box itself clears the choice.
			Globals.StatusWindow.Close();
			Assert.False(viewModel.IsConnectionStatusShown || ViewerConfig.IsStatusWindowVisible);

			viewModel.IsConnectionStatusShown = true;
			// Exit must keep the saved choice so the box returns at the next start.
			ClickTrayMenu("Exit");
			Assert.True(ViewerConfig.IsStatusWindowVisible);
		}

		[AvaloniaFact]
		public void StatusBoxComesBackAtStartAndCountsConnectedUsers()
		{
			ViewerConfig.IsStatusWindowVisible = true;
			// Building a MainWindow is expected to bring the box back from the saved setting.
			new MainWindow();
			var status = (TextBlock)Globals.StatusWindow.Content;
			Assert.Equal("No Moxy users are currently connected to the desktop.", status.Text);
			// Two loopback clients must be counted as two users.
			using (new TcpClient("127.0.0.1", ViewerConfig.Port))
			using (new TcpClient("127.0.0.1", ViewerConfig.Port))
				WaitFor(() => status.Text == "2 Moxy user(s) are currently connected to the desktop.");
			ClickTrayMenu("Exit");
		}
	}
}
