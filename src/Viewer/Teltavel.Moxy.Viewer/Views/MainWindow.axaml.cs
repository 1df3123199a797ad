/*
 * Main settings window; closing it marks the app as shutting down, and ViewModel is null until a
 * MainWindowViewModel is its DataContext.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Teltavel.Moxy.Viewer
{
	public class MainWindow : Window
	{
		public MainWindow()
			=> AvaloniaXamlLoader.Load(this);

		protected override void OnClosing(WindowClosingEventArgs e)
		{
			Globals.IsShuttingDown = true;
			base.OnClosing(e);
		}

		public MainWindowViewModel ViewModel
			=> DataContext as MainWindowViewModel;
	}
}
