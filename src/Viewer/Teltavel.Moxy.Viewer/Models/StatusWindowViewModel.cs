/*
 * Supplies the status window's text. A 100 ms dispatcher timer raises a change notification for
 * Status, and each read of Status builds the text again from MainApplication.UserConnectionCount.
 */
using System;
using Avalonia.Threading;

namespace Teltavel.Moxy.Viewer
{
	public class StatusWindowViewModel : ViewModelBase
	{
		/// <summary>
		/// Gets the title
		/// </summary>
		public string Title { get; } = "MoxyViewer Connection Status";

		public StatusWindowViewModel()
		{
			var refreshTimer = new DispatcherTimer()
			{
				Interval = TimeSpan.FromMilliseconds(100),
				IsEnabled = true
			};
			refreshTimer.Tick += RefreshTimer_Tick;
			refreshTimer.Start();
		}

		public string Status
        {
            get
            {
				int userCount = MainApplication.UserConnectionCount;
                // A negative count means unknown, zero means no users, and any other count is
                // written out; for example 3 gives "3 Moxy user(s) are currently connected to the
                // desktop."
                if (userCount < 0)
                {
					return "The connection status of Moxy users to the desktop is unknown, due to current Windows security settings.";
                }
                else if (userCount == 0)
                {
					return "No Moxy users are currently connected to the desktop.";
                }
                else
                {
					return string.Format("{0} Moxy user(s) are currently connected to the desktop.", userCount);
                }
			}
        }
		
		private void RefreshTimer_Tick(object sender, EventArgs e)
		{
			Globals.ExecuteOnGuiThread(() => 
			{
				OnPropertyChanged("Status");
			});
		}

	}
}
