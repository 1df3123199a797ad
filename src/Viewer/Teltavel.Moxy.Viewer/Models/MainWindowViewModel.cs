/*
 * Backs the settings window. It copies the viewer configuration (running mode, log level, kernel
 * buffer size and whether the status box is shown) into bindable properties, marks the view model
 * as changed when the user picks different values, and writes the values back. UpdateFromSource
 * loads from ViewerConfig and clears IsUpdated. UpdateToSourceAsync disables the view, saves on a
 * background task (switching between application and service mode when needed), then re-enables
 * the view and reloads on the GUI thread. The OK, Cancel and Apply commands can run only while
 * IsEnabled is true; Apply also needs IsUpdated.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using NLog;

namespace Teltavel.Moxy.Viewer
{
	public class MainWindowViewModel : ViewModelBase
	{
		#region Properties
		/// <summary>
		/// Gets the application title with version number
		/// </summary>
		public string Title { get; } = string.Format("MoxyViewer ({0} bit) v{1}", Globals.Is64Bit ? "64" : "32", Globals.ApplicationProductVersion);

		/// <summary>
		/// Gets the read-only warning text
		/// </summary>
		public string EditWarningText { get; } = "You need to restart the MoxyViewer as administrator to update the settings.";

		/// <summary>
		/// Gets the boolean value indicating whether the window view is editable
		/// </summary>
		public bool IsReadonly { get; } = !Globals.IsAdministrator;

		public string RunningModeCaption { get; } = "Running Mode:";

		public string[] RunningModes { get; } = new[] { "Application", "Service" };

		public string LogLevelCaption { get; } = "Log Level:";

		/// <summary>
		/// SelectedLogLevel holds one of these names; it is turned back into a LogLevel with
		/// LogLevel.FromString when it is saved.
		/// </summary>
		public string[] LogLevels { get; } = new[] { LogLevel.Trace.Name, LogLevel.Debug.Name, LogLevel.Info.Name, LogLevel.Warn.Name, LogLevel.Error.Name, LogLevel.Off.Name };

		public string KernelBufferSizeCaption { get; } = "Buffer Size:";

		public int[] KernelBufferSizes { get; } = new[] { 8192, 16384, 32768, 65536, 131072, 262144 };

		public string OkButtonCaption { get; } = "OK";

		public string CancelButtonCaption { get; } = "Cancel";

		public string ApplyButtonCaption { get; } = "Apply";

		/// <summary>
		/// Starts true so the commands are usable; UpdateToSourceAsync sets it false while a save
		/// is in progress.
		/// </summary>
		private bool isEnabled = true;

		private string selectedRunningMode;

		private string selectedLogLevel;

		private int kernelBufferSize;

		private ICommand okCommand;
		private ICommand cancelCommand;
		private ICommand applyCommand;
		/// <summary>
		/// Marks unsaved edits; the selection setters set it and UpdateFromSource clears it.
		/// </summary>
		private bool isUpdated;

		#endregion Properties

		public MainWindowViewModel() 
			: base()
		{
			// Loads the stored configuration so the bound controls start with the saved values and
			// IsUpdated is false.
			UpdateFromSource();
		}

		/// <summary>
		/// Depends on IsEnabled, so the IsEnabled setter raises a change notification for this
		/// property by name.
		/// </summary>
		public bool IsEditable
			=> Globals.IsAdministrator && IsEnabled;

		public string ConnectionStatusConfigText
			=> "Show connection status box";

		/// <summary>
		/// Reads ViewerConfig on every get, with no field behind it. The setter stores the flag
		/// first, then on the GUI thread either shows the status window or closes it and discards
		/// it, and raises the change notification last.
		/// </summary>
		public bool IsConnectionStatusShown
		{
			get => ViewerConfig.IsStatusWindowVisible;
			set
			{
				ViewerConfig.IsStatusWindowVisible = value;
				if (value)
				{
					Globals.ExecuteOnGuiThread(() =>
					{
						// Reuses a status window that already exists instead of opening a second
						// one.
						Globals.StatusWindow ??= new StatusWindow();
						Globals.StatusWindow.Show();
						OnPropertyChanged("IsConnectionStatusShown");
					});
				}
				else
				{
					Globals.ExecuteOnGuiThread(() =>
					{
						if (Globals.StatusWindow != null && Globals.StatusWindow.IsVisible)
							Globals.StatusWindow.Close();
						// Cleared so that the next time the box is shown a new window is built.
						Globals.StatusWindow = null;
						OnPropertyChanged("IsConnectionStatusShown");
					});
				}
			}
		}

		public string SelectedRunningMode
		{
			get => selectedRunningMode;
			set
			{
				// The comparison must run before RaiseAndSetIfChanged overwrites the field.
				// Choosing the old value again does not clear IsUpdated.
				if(selectedRunningMode != value)
                {
					IsUpdated = true;
                }
				this.RaiseAndSetIfChanged(ref selectedRunningMode, value);
			}
		}

		public string SelectedLogLevel
        {
			get => selectedLogLevel;
            set
            {
				if (selectedLogLevel != value)
				{
					IsUpdated = true;
				}
				this.RaiseAndSetIfChanged(ref selectedLogLevel, value);
			}
        }

		/// <summary>
		/// For example, "Info" becomes LogLevel.Info and then its Ordinal, which is the number
		/// stored in ViewerConfig.LogLevel.
		/// </summary>
		public int SelectedLogLevelOrdinal
			=> LogLevel.FromString(this.SelectedLogLevel).Ordinal;

		public int SelectedKernelBufferSize
		{
			get => kernelBufferSize;
			set
			{
				if (kernelBufferSize != value)
				{
					IsUpdated = true;
				}
				this.RaiseAndSetIfChanged(ref kernelBufferSize, value);
			}
		}

		public ICommand OkButtonCommand
		{
			// Created on first use and then cached. When there are edits, the window is hidden
			// only after the save task finishes; otherwise it is hidden at once.
			get => okCommand ?? (okCommand = ReactiveCommand.Create(
                (() =>
                {					
					if (IsUpdated)
                    {
						UpdateToSourceAsync().ContinueWith((t) =>
						{
							Globals.ExecuteOnGuiThread(() => 
							{
								Globals.MainWindow.Hide();
							});
						});
                    }
                    else
                    {
						Globals.ExecuteOnGuiThread(() =>
						{
							Globals.MainWindow.Hide();
						});
					}
                }),
                    this.WhenAny(x => x.IsEnabled, o => o.Value))
            );
        }

		public ICommand CancelButtonCommand
		{
			get => cancelCommand ?? (cancelCommand = ReactiveCommand.Create(
				(() =>
				{
					// Discards the edits by reloading from ViewerConfig, which also resets
					// IsUpdated.
					UpdateFromSource();
					Globals.ExecuteOnGuiThread(() =>
					{
						Globals.MainWindow.Hide();
					});
				}),
					this.WhenAny(x => x.IsEnabled, o => o.Value))
				);
		}

		public ICommand ApplyButtonCommand
        {
			// Can run only when there are unsaved edits and no save is in progress.
			get => applyCommand ?? (applyCommand = ReactiveCommand.Create(
				UpdateToSourceAsync,
				this.WhenAny(x => x.IsUpdated, x => x.IsEnabled, (o1, o2) => o1.Value && o2.Value))
			);
		}

		public bool IsUpdated
        {
			get => isUpdated;
			private set => this.RaiseAndSetIfChanged(ref isUpdated, value);
		}

		public bool IsEnabled
        {
			get => isEnabled;
			private set
            {
				this.RaiseAndSetIfChanged(ref isEnabled, value);
				this.RaisePropertyChanged("IsEditable");
			}
		}

		public void UpdateFromSource()
        {
			// Assigning the property to itself runs the setter, so the status window is shown or
			// closed to match the stored flag.
			IsConnectionStatusShown = IsConnectionStatusShown;
			SelectedRunningMode = ViewerConfig.IsRunningAsService ? "Service" : "Application";
			SelectedLogLevel = LogLevel.FromOrdinal(ViewerConfig.LogLevel).Name;
			SelectedKernelBufferSize = ViewerConfig.KernelBufferSize;
			// Cleared last, because each setter above sets it whenever a value differs.
			IsUpdated = false;
		}

		public Task UpdateToSourceAsync()
		{			
			// The view is disabled and the wait cursor set on the calling thread before the
			// background work starts.
			IsEnabled = false;
			Globals.MainWindow.Cursor = Avalonia.Input.Cursor.Parse("Wait");
			return Task.Run(() =>
			{
				// The log level and buffer size are written on every save; the running mode is
				// changed only when the selection differs from the stored mode.
				ViewerConfig.LogLevel = SelectedLogLevelOrdinal;
				Logging.Level = LogLevel.FromString(SelectedLogLevel);
				ViewerConfig.KernelBufferSize = SelectedKernelBufferSize;

				// Switching from service to application: the application is stopped, the service
				// is stopped and uninstalled when present, the flag is stored, and the application
				// is restarted. If the updater reports a newer version, a message is shown and the
				// switch is skipped, but the log level and buffer size have already been written.
				if (SelectedRunningMode == "Application" && ViewerConfig.IsRunningAsService)
				{
					MainApplication.IsBrowserOpened = true;
					if(Updater.CheckLatestVersion() != null)
                    {						
						Globals.ShowMessageBox("Moxy Error", "Failed to switch the running mode because there is a new version available. Please reboot your PC to apply the new update first.");
						return;
					}
					MainApplication.Stop();

					if (ViewerService.IsRunning)
						ViewerService.Stop();

					if (ViewerService.IsInstalled)
						ViewerService.Uninstall();

					// In this branch the comparison is false, so the stored flag becomes false.
					ViewerConfig.IsRunningAsService = SelectedRunningMode == "Service";
					MainApplication.Start();
				}
				else if (SelectedRunningMode == "Service" && !ViewerConfig.IsRunningAsService)
				{
					// Switching from application to service uses the same update check, then stops
					// the application, stores true, installs and starts the service if needed, and
					// restarts the application.
					if (Updater.CheckLatestVersion() != null)
					{
						Globals.ShowMessageBox("Moxy Error", "Failed to switch the running mode because there is a new version available. Please reboot your PC to apply the new update first.");
						return;
					}
					MainApplication.Stop();
					ViewerConfig.IsRunningAsService = SelectedRunningMode == "Service";
					if (!ViewerService.IsInstalled)
						ViewerService.Install();

					if (!ViewerService.IsRunning)
						ViewerService.Start();
					MainApplication.Start();
				}
				
			}).ContinueWith((t) => Globals.ExecuteOnGuiThread(() =>
			{
				// This continuation runs on the GUI thread when the task ends, however it ended.
				// It re-enables the view, reloads what was actually stored (which also clears
				// IsUpdated) and restores the cursor.
				IsEnabled = true;
				UpdateFromSource();
				Globals.MainWindow.Cursor = Avalonia.Input.Cursor.Default;
			}));
		}

	}
}
