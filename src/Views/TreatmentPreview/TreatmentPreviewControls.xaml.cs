using DentalConfig;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace DentalDB.Views.TreatmentPreview
{
    /// <summary>
    /// Interaction logic for TreatmentWatchDog.xaml
    /// </summary>
    public partial class TreatmentWatchDog : UserControl
	{
		/// <summary>
		/// The instance of the FileSystemWatcher creating the activation events.
		/// </summary>
		private FileSystemWatcher _watchdog;

		/// <summary>
		/// Initializes a new instance of the type <see cref="TreatmentWatchDog"/>.
		/// </summary>
		public TreatmentWatchDog()
		{
			this.InitializeComponent();

			this.Loaded += TreatmentWatchDog_Loaded;
			this.Unloaded += TreatmentWatchDog_Unloaded;
		}

		/// <summary>
		/// Becoming visible restarts watching, because InitializeWatchdog does nothing while the
		/// control is hidden.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			if (e.Property == UIElement.IsVisibleProperty && (bool)e.NewValue == true)
			{
				InitializeWatchdog();
			}

			base.OnPropertyChanged(e);
		}

		private void AddResourceIfNotPresent(string key, object value)
		{
			if (this.TryFindResource(key) == null)
				this.Resources.Add(key, value);
		}

		#region Event handlers

		void TreatmentWatchDog_Unloaded(object sender, RoutedEventArgs e)
		{
			DisableWatchdog();
		}

		/// <summary>
		/// Indicators are assigned before the watcher starts so the first refresh has a list to
		/// update.
		/// </summary>
		void TreatmentWatchDog_Loaded(object sender, RoutedEventArgs e)
		{
			StatusIndicators = DentalDBInterface.TreatmentStatusIndicators;
			InitializeWatchdog();
		}

		#endregion

		#region Dependency properties

		/// <summary>
		/// The status indicators which are updated on file changes
		/// </summary>
		public static readonly DependencyProperty StatusIndicatorsProperty = DependencyProperty.Register("StatusIndicators",
			typeof(StatusIndicatorList),
			typeof(TreatmentWatchDog),
			new PropertyMetadata(null));
		/// <summary>
		/// The status indicators which are updated on file changes
		/// </summary>
		public StatusIndicatorList StatusIndicators
		{
			get { return (StatusIndicatorList)GetValue(StatusIndicatorsProperty); }
			set { SetValue(StatusIndicatorsProperty, value); }
		}

		/// <summary>
		/// The path which needs to be watched for file changes
		/// </summary>
		public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(TreatmentWatchDog),
			new PropertyMetadata(null, OnPathPropertyChanged));

		/// <summary>
		/// The path which needs to be watched for file changes
		/// </summary>
		public string Path
		{
			get { return (string)GetValue(PathProperty); }
			set { SetValue(PathProperty, value); }
		}

		public string ProjectName { get; set; }

		/// <summary>
		/// Reinitialize the watchdog after a path change
		/// </summary>
		private static void OnPathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var watchDog = (TreatmentWatchDog)d;
			watchDog.InitializeWatchdog();
		}

		#endregion

		/// <summary>
		/// Sets up the file system watcher
		/// </summary>
		private void InitializeWatchdog()
		{
			// only initialize the watchdog when the control is visible
			if (!IsVisible)
				return;

			//#00024897
			if (!Directory.Exists(Path))
			{
				// A missing folder stops any previous watcher and still queues a refresh;
				// UpdateIndicatorStates then returns early because the path does not exist.
				DisableWatchdog();
				this._watchdog_Changed(null, null);
				return;
			}

			// Disposes the previous watcher first so a path change never leaves two watchers
			// raising events.
			if (_watchdog != null)
				DisableWatchdog();

			try
			{
				_watchdog = new FileSystemWatcher(Path);
				_watchdog.IncludeSubdirectories = true;
				// Only create, delete and rename are watched; content changes to an existing file
				// do not trigger a refresh.
				_watchdog.Created += _watchdog_Changed;
				_watchdog.Deleted += _watchdog_Changed;
				_watchdog.Renamed += _watchdog_Changed;
				_watchdog.EnableRaisingEvents = true;

				// Forces one refresh right away so indicators reflect files already present, not
				// only later changes.
				this._watchdog_Changed(null, null);
			}
			catch (Exception ex)
			{
				// Watcher setup failures are shown to the user rather than thrown; the control
				// then has no active watcher.
				DentalConfig.SolverenMessageBox.Show(ex.Message);
			}

		}

		private void DisableWatchdog()
		{
			if (_watchdog != null)
			{
				_watchdog.EnableRaisingEvents = false;
				_watchdog.Created -= _watchdog_Changed;
				_watchdog.Deleted -= _watchdog_Changed;
				_watchdog.Renamed -= _watchdog_Changed;
				_watchdog.Dispose();
				_watchdog = null;
			}
		}

		/// <summary>
		/// Called on watcher threads and directly with null arguments; the work is marshalled to
		/// the UI thread at Background priority. Without an application dispatcher the event is
		/// dropped.
		/// </summary>
		private void _watchdog_Changed(object sender, FileSystemEventArgs e)
		{
			if (Application.Current != null && Application.Current.Dispatcher != null)
				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
					(Action)UpdateIndicatorStates);
                    }

		/// <summary>
		/// Runs on the UI thread. Returns without updating when the path is empty, missing, or no
		/// indicator list is set.
		/// </summary>
		private void UpdateIndicatorStates()
		{
			//#00024897
			if (string.IsNullOrWhiteSpace(Path) || !Directory.Exists(Path) || StatusIndicators == null)
				return;


			StatusIndicators.UpdateStatus(Path, ProjectName);

			// Makes WPF re-evaluate command CanExecute, so step buttons reflect the new status
			// immediately.
			CommandManager.InvalidateRequerySuggested();
		}


	}
}
