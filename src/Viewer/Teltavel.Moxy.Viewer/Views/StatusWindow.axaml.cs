/*
 * Code-behind for the connection status window. It places the window at the top centre of the
 * primary screen when it opens. When the user closes it, it clears the main view model's flag so
 * the setting and its checkbox match.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using System;

namespace Teltavel.Moxy.Viewer
{
	public class StatusWindow : Window
	{
		public StatusWindow()
		{
			InitializeComponent();
			new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.Background, (sender, args) =>
			{
				Arrange(Bounds);
			});
		}

		protected override void OnOpened(EventArgs e)
		{
			base.OnOpened(e);
			// Centres the window horizontally; for example, a screen centre X of 960 and a width
			// of 400 give x = 760, with y = 0 at the top edge.
			Position = new PixelPoint((int)(Screens.Primary.Bounds.Center.X - Width / 2), 0);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// Skipped during shutdown. Otherwise, setting the flag to false also stores it in
			// ViewerConfig and clears Globals.StatusWindow.
			if (!Globals.IsShuttingDown)
				Globals.MainWindow.ViewModel.IsConnectionStatusShown = false;
		}

		private void InitializeComponent()
		{
			AvaloniaXamlLoader.Load(this);
		}

		public StatusWindowViewModel ViewModel
			=> DataContext as StatusWindowViewModel;
	}
}
