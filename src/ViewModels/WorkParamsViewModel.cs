/*
 * Backs a dialog where the user picks a material configuration (WorkParams), either from the local
 * files listed in the application settings or from a list fetched from a dentalshare account, and
 * then hands the loaded result to whoever listens on RequestCloseView. The constructor loads the
 * per-machine preferences, builds the local list, subscribes to the shared DentalShareHelper login
 * events when dentalshare is active, and preselects the requested or default configuration. The
 * local and dentalshare selections exclude each other: setting one clears the other, and the two
 * default properties follow the same rule. OkCommand loads the chosen entry (downloading
 * dentalshare entries asynchronously), may store it as default, saves the machine preferences and
 * closes. Dispose detaches the handlers from DentalShareHelper.Instance.
 */
using System;
using System.Security;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Data;
using System.Diagnostics;
using System.IO;

using GalaSoft.MvvmLight;
using DentalConfig;
using DentalDB;
using DentalConfig.Utils;
using DentalGUIHelper;
using DentalDB.DentalObjects.Utils;
using System.Windows.Media;
using System.Security.Principal;
using System.Windows.Controls;
using System.Printing;
using DentalDB.DentalObjects;

using DBDentalShareConnector.ViewModels;
using DentalDB.DataAccess.Model;
using DBDentalShareConnector;

namespace DentalDB.ViewModels
{
	public class WorkParamsViewModel : ViewModelBase, IDisposable
	{
		/// <summary>
		/// Becomes true on the first non-null selection and is never reset, so once the user has
		/// chosen anything the outdated-configuration warning stays hidden.
		/// </summary>
		private bool _anySelectionWasDone;
		/// <summary>
		/// Set only after a dentalshare list was fetched successfully and never cleared; it keeps a
		/// dentalshare-based warning from showing before the list could be searched.
		/// </summary>
		private bool _dentalshareWorkParamsWhereRetrieved = false;
		/// <summary>
		/// Loaded in InitUserPreferences, passed to every LocalWorkParamDescriptor and saved back
		/// in ExecuteOk.
		/// </summary>
		private WorkParamsMachinePreferenceList _mfSettings;
		/// <summary>
		/// True while ExecuteOk awaits the download; both CanExecuteOk and CanExecuteCancel return
		/// false during that time.
		/// </summary>
		private bool _isDentalShareWorkParamsDownloading;
		private bool _disposed;

		private Brush _tileColor;
		public Brush TileColor { get { return _tileColor; } set { base.Set(() => TileColor, ref _tileColor, value); } }

		/// <summary>
		/// Read from the settings on every access, so it follows the current value of
		/// ShowDentalShareUploadButton.
		/// </summary>
		public bool IsDentalShareActive
		{
			get { return Config.ApplicationSettings.ShowDentalShareUploadButton; }
		}

		private bool _isLoggedIn;
		public bool IsLoggedIn { get { return _isLoggedIn; } set { base.Set(() => IsLoggedIn, ref _isLoggedIn, value); } }

		#region Local WorkParams

		public ObservableCollection<LocalWorkParamDescriptor> LocalWorkParamList { get; set; }
		public ICollectionView LocalWorkParamListView { get; set; }

		#endregion

		#region Dental-Share WorkParams

		public ObservableCollection<WorkParamsDescriptor> DentalShareWorkParamList { get; set; }

		#endregion

		#region Current WorkParams
		private LocalWorkParamDescriptor _currentWorkParamLocal;
		public LocalWorkParamDescriptor CurrentWorkParamLocal
		{
			get { return _currentWorkParamLocal; }
			set
			{
				// The OR assignment means a null selection never clears the flag.
				_anySelectionWasDone |= value != null;

				base.Set(() => CurrentWorkParamLocal, ref _currentWorkParamLocal, value);
				// Writing the dentalshare backing field directly, rather than through its setter,
				// clears that selection without the setter clearing the local one again.
				base.Set(() => CurrentWorkParamDS, ref _currentWorkParamDS, null);

				// Local entries never carry the empty-configuration warning, so any dentalshare
				// warning is removed.
				base.Set(() => WarningMessage, ref _warningMessage, null);
				// The property is computed from the selection fields, so the view must be told to
				// read it again.
				RaisePropertyChanged(() => ShowMaterialConfigurationOutdatedWarning);
			}
		}

		private WorkParamsDescriptor _currentWorkParamDS;
		public WorkParamsDescriptor CurrentWorkParamDS
		{
			get { return _currentWorkParamDS; }
			set
			{
				// Clears the local selection first so that at most one of the two selections is
				// ever non-null.
				base.Set(() => CurrentWorkParamLocal, ref _currentWorkParamLocal, null);
				base.Set(() => CurrentWorkParamDS, ref _currentWorkParamDS, value);

				_anySelectionWasDone |= value != null;

				// An entry whose raw hash is in DentalshareWorkParamsHashesTreatedAsNotSet gets a
				// warning built from its display name and user name; CanExecuteOk also rejects
				// such an entry.
				var warningMessage = value != null && IsWorkParamsToBeTreatedAsEmpty(value) ?
					ConfigBase.Translation.StringFormat("DentalShare.WorkParamsNotSpecified", value.DisplayName, value.Username) :
					null;

				base.Set(() => WarningMessage, ref _warningMessage, warningMessage);
				RaisePropertyChanged(() => ShowMaterialConfigurationOutdatedWarning);
			}
		}

		private string _warningMessage;
		/// <summary>
		/// This setter raises no change notification; only the Set calls in the selection setters
		/// notify the view.
		/// </summary>
		public string WarningMessage { get { return _warningMessage; } set { _warningMessage = value; } }

		private string _materialConfigurationOutdatedWarningTitle;
		public string MaterialConfigurationOutdatedWarningTitle
		{
			get { return _materialConfigurationOutdatedWarningTitle; }
			set { Set(() => MaterialConfigurationOutdatedWarningTitle, ref _materialConfigurationOutdatedWarningTitle, value); }
		}

		private string _materialConfigurationOutdatedWarning;
		public string MaterialConfigurationOutdatedWarning
		{
			get { return _materialConfigurationOutdatedWarning; }
			set { Set(() => MaterialConfigurationOutdatedWarning, ref _materialConfigurationOutdatedWarning, value); }
		}

		public ICommand CloseMaterialConfigurationOutdatedWarningCommand { get; set; }

		private bool _closeMaterialConfigurationOutdatedWarningWasShown = false;
		/// <summary>
		/// Example: the project asked for a local file that is no longer listed, so
		/// CurrentWorkParamLocal stays null and the warning shows until the user selects something
		/// or dismisses it. For a dentalshare request it also waits until the list was retrieved.
		/// </summary>
		public bool ShowMaterialConfigurationOutdatedWarning
		{
			get
			{
				bool showWarning = false;

				showWarning =
					(_wpSelectOnLoad is WorkParamsInfoDentalShare && _dentalshareWorkParamsWhereRetrieved && CurrentWorkParamDS == null) ||
					(!(_wpSelectOnLoad is WorkParamsInfoDentalShare) && CurrentWorkParamLocal == null);

				return !_closeMaterialConfigurationOutdatedWarningWasShown && !_anySelectionWasDone && _wpSelectOnLoad != null && showWarning;
			}
		}

		private LocalWorkParamDescriptor _defaultWorkParamLocal;
		public LocalWorkParamDescriptor DefaultWorkParamLocal
		{
			get { return _defaultWorkParamLocal; }
			// Mirrors the selection setters: setting one default clears the other.
			set { base.Set(() => DefaultWorkParamLocal, ref _defaultWorkParamLocal, value); base.Set(() => DefaultWorkParamDS, ref _defaultWorkParamDS, null); }
		}

		private WorkParamsDescriptor _defaultWorkParamDS;
		public WorkParamsDescriptor DefaultWorkParamDS
		{
			get { return _defaultWorkParamDS; }
			set { base.Set(() => DefaultWorkParamLocal, ref _defaultWorkParamLocal, null); base.Set(() => DefaultWorkParamDS, ref _defaultWorkParamDS, value); }
		}
		#endregion

		/// <summary>
		/// When true, ExecuteOk stores the loaded configuration as the new default before closing.
		/// </summary>
		public bool UseSelectionAsDefault
		{
			get;
			set;
		}

		public MainLoginViewModel DentalShareView { get; set; }

		#region commands

		#region sign in and manage account
		private RelayCommand _manageAccount;
		public ICommand ManageAccountCommand { get { return _manageAccount; } }
		private RelayCommand _signoutAccount;
		public ICommand SignOutCommand { get { return _signoutAccount; } }
		#endregion
		#region process changes

		private RelayCommand _ok;
		public ICommand OkCommand
		{
			get { return _ok; }
		}

		private RelayCommand _cancel;
		public ICommand CancelCommand
		{
			get { return _cancel; }
		}

		#endregion

		#endregion

		#region dialog close handler
		public event RequestCloseViewHandler RequestCloseView;

		public event Action<string> RequestShowError;

		#endregion

		/// <summary>
		/// Initially requested WorkParams to select
		/// </summary>
		private WorkParamsInfo _wpSelectOnLoad;

		/// <summary>
		/// Runs for both OK and Cancel, so credentials the user chose not to remember are dropped
		/// before listeners react to the closing.
		/// </summary>
		protected void OnRequestCloseView(bool selectionDone, WorkParamsInfo wpInfo)
		{

			// Logout if not to be remembered
			if (IsDentalShareActive && !DentalShareHelper.Instance.RememberCredentials)
			{
				DentalShareHelper.Instance.Logout();
			}

			// Copying the delegate into a local keeps it from becoming null between the check and
			// the call.
			var h = RequestCloseView;
			if (h != null)
				h(selectionDone, wpInfo);
		}

		protected void OnRequestShowError(string error)
		{
			var h = RequestShowError;
			if (h != null)
				h(error);
		}

		/// <summary>
		/// Order matters: preferences must exist before the descriptors are built, the dentalshare
		/// list must be filled before SelectDefaultWorkParamsIfPossible searches it, and the
		/// collection view is created after the preselection.
		/// </summary>
		public WorkParamsViewModel(DentalDB.DataAccess.Model.WorkParamsInfo wpselectOnLoad)
		{
			_wpSelectOnLoad = wpselectOnLoad;

			_signoutAccount = new RelayCommand(Logout);
			_ok = new RelayCommand(ExecuteOk, CanExecuteOk);
			_cancel = new RelayCommand(ExecuteCancel, CanExecuteCancel);

			LocalWorkParamList = new ObservableCollection<LocalWorkParamDescriptor>();
			DentalShareWorkParamList = new ObservableCollection<WorkParamsDescriptor>();

			InitUserPreferences();

			// Each key/value pair becomes one descriptor; a null or empty dictionary leaves the
			// local list empty.
			var wpList = Config.ApplicationSettings.LocalWorkParamsDBList;

			if (wpList != null && wpList.Count > 0)
			{
				foreach (var keyValuePair in wpList)
				{
					var wp = new LocalWorkParamDescriptor(keyValuePair.Key, keyValuePair.Value, _mfSettings);
					LocalWorkParamList.Add(wp);
				}
			}

			CloseMaterialConfigurationOutdatedWarningCommand = new RelayCommand(ExecuteCloseMaterialConfigurationOutdatedWarning);

			{
				// set tile color from application resources
				TileColor = Application.Current.TryFindResource("DentalShareUserTileColor") as Brush
					?? new SolidColorBrush(Colors.White);
			}

			if (IsDentalShareActive)
			{
				DentalShareView = new MainLoginViewModel();
				// Only created here, so ManageAccountCommand returns null when dentalshare is
				// inactive.
				_manageAccount = new RelayCommand(o => DentalShareHelper.Instance.OpenDentalShareWithCurrentGroup());

				DentalShareHelper.Instance.LoginFinished += Instance_LoginFinished;
				DentalShareHelper.Instance.LoggedOut += Instance_LoggedOut;

				// Already logged in?
				if (DentalShareHelper.Instance.IsLoggedIn)
				{
					// When not yet logged in, the list stays empty until Instance_LoginFinished
					// fills it.
					UpdateDentalShareWorkParamList();
				}
			}

			SelectDefaultWorkParamsIfPossible();

			LocalWorkParamListView = CollectionViewSource.GetDefaultView(LocalWorkParamList);
			if(!Config.ApplicationSettings.UseLegacyMaterialConfigurationWarning && CurrentWorkParamLocal == null
				&& LocalWorkParamListView != null)
			{
				// Position -1 puts the view before its first item, so no local entry appears
				// current when nothing matched the request.
				LocalWorkParamListView.MoveCurrentToPosition(-1);
			}
			// Vetoes leaving a local entry that offers machine selection but has no machine
			// selected, so every entry keeps at least one machine; ExecuteOk repeats the check for
			// the entry still selected.
			LocalWorkParamListView.CurrentChanging += (sender, e) =>
			{
				ICollectionView view = LocalWorkParamListView;
				LocalWorkParamDescriptor wp = view.CurrentItem as LocalWorkParamDescriptor;
				if (wp != null)
				{
					if (wp.IsMachineSelectionPossible
						&& !wp.AnyMachineSelected)
					{
						e.Cancel = true;
						SolverenNotification.Show("DentalDB.MachineUserPreferencesKeepAtLeastOneSelected",
							"Error",
							MessageBoxImage.Warning,
							true);
					}
				}
			};
		}

		/// <summary>
		/// Dismissal is one-way; nothing sets the flag back to false.
		/// </summary>
		private void ExecuteCloseMaterialConfigurationOutdatedWarning(object o)
		{
			_closeMaterialConfigurationOutdatedWarningWasShown = true;
			RaisePropertyChanged(() => ShowMaterialConfigurationOutdatedWarning);
		}

		/// <summary>
		/// If the preference file cannot be loaded, an empty list is used and the user is warned.
		/// </summary>
		private void InitUserPreferences()
		{
			var r = WorkParamsMachinePreferenceList.Load(WorkParamsMachinePreferenceList.FileLocation);
			if (r.Success)
			{
				_mfSettings = r.Result;
				return;
			}

			_mfSettings = new WorkParamsMachinePreferenceList();
			SolverenNotification.Show("DentalDB.MachineUserPreferencesFileCorruptOrInaccessible",
				"Warning",
				MessageBoxImage.Warning,
				true);
		}

		/// <summary>
		/// An explicit _wpSelectOnLoad takes precedence over WorkParamsInfo.Default. Local entries
		/// match by file name ignoring case, dentalshare entries by user name and hash with ordinal
		/// string equality. It also runs after each successful login and then replaces the current
		/// selection.
		/// </summary>
		private void SelectDefaultWorkParamsIfPossible()
		{
			// Work out selection to be done
			var wpSelect = WorkParamsInfo.Default; // By default use current default
			if (_wpSelectOnLoad != null)
				wpSelect = _wpSelectOnLoad; // But preselect specific WorkParams if given
			
			if(wpSelect != null)
			{
				if (wpSelect is WorkParamsInfoLocal)
				{
					var wpInfoLocal = (WorkParamsInfoLocal)wpSelect;
					LocalWorkParamDescriptor configItem = LocalWorkParamList.FirstOrDefault(item =>
							item.FileName.Equals(wpInfoLocal.FullFileName, StringComparison.InvariantCultureIgnoreCase));
		
					// Assigned even when null, which clears any dentalshare selection and the
					// warning text.
					CurrentWorkParamLocal = configItem;
					if (configItem == null)
					{
						// Legacy mode shows a popup notification; otherwise the text is stored for
						// the inline warning bound to ShowMaterialConfigurationOutdatedWarning.
						if (Config.ApplicationSettings.UseLegacyMaterialConfigurationWarning)
						{
							ShowUsedWorkParamsIfNotFound();
						} else {
							MaterialConfigurationOutdatedWarning = ConfigBase.Translation.StringFormat("LocalMaterialConfigurationUsedInProjectUpdatedInMeanwhile", wpInfoLocal.Description);
							MaterialConfigurationOutdatedWarningTitle = ConfigBase.Translation["LocalMaterialConfigurationUsedInProjectUpdatedInMeanwhile.Title"];
						}
					}
				}
				else if(wpSelect is WorkParamsInfoDentalShare)
				{
					var wpInfoDentalShare = (WorkParamsInfoDentalShare)wpSelect;
					// Before login the dentalshare list is empty, so this lookup returns null
					// until the post-login call.
					WorkParamsDescriptor configItem = DentalShareWorkParamList.FirstOrDefault(item =>
							item.Username == wpInfoDentalShare.Username
							&& item.Hash_SHA256 == wpInfoDentalShare.Hash);
		
					CurrentWorkParamDS = configItem;
					if (configItem == null)
					{
						if(Config.ApplicationSettings.UseLegacyMaterialConfigurationWarning)
						{
							ShowUsedWorkParamsIfNotFound();
						}
						else
						{
							MaterialConfigurationOutdatedWarning = ConfigBase.Translation.StringFormat("DentalshareMaterialConfigurationUsedInProjectUpdatedInMeanwhile", wpInfoDentalShare.DisplayName);
							MaterialConfigurationOutdatedWarningTitle = ConfigBase.Translation["DentalshareMaterialConfigurationUsedInProjectUpdatedInMeanwhile.Title"];
						}
					}
				}
				else if(wpSelect is WorkParamsInfoLocalImport)
				{
					// Imported configurations are never searched in a list; in legacy mode this
					// case shows nothing.
					if(Config.ApplicationSettings.UseLegacyMaterialConfigurationWarning == false)
					{
						MaterialConfigurationOutdatedWarning = ConfigBase.Translation["CurrentMaterialConfigurationNotFoundInMaterialConfigurationList"];
						MaterialConfigurationOutdatedWarningTitle = ConfigBase.Translation["CurrentMaterialConfigurationNotFoundInMaterialConfigurationList.Title"];
					}
				}
			}
		}

		private void ShowUsedWorkParamsIfNotFound()
		{
			SolverenNotification.Show("CurrentMaterialConfigurationNotFoundInMaterialConfigurationList",
				"Warning",
				MessageBoxImage.Exclamation,
				true);
		}
		/// <summary>
		/// The DS branch downloads and verifies, the local branch checks machine selection and
		/// reads the file; each failure shows a message and returns with the dialog still open.
		/// With neither selected, paramsInfo stays null.
		/// </summary>
		private async void ExecuteOk(object o)
		{
			var paramsInfo = default(DentalDB.DataAccess.Model.WorkParamsInfo);

			// Finally load proper WorkParams
			if (CurrentWorkParamDS != null)
				try
				{
					// Set before the await and reset in finally on every path, so OK and Cancel
					// stay disabled only during the download.
					_isDentalShareWorkParamsDownloading = true;
					// The downloaded data is combined with the entry's user name and display name
					// to build the WorkParamsInfo.
					paramsInfo = WorkParamsInfoHelper.FromDentalShare(await DBDentalShareConnector.DentalShareHelper.Instance.GetWorkParamsAsync(CurrentWorkParamDS.Username, CurrentWorkParamDS.DisplayName), CurrentWorkParamDS.Username, CurrentWorkParamDS.DisplayName);
				}
				catch (DBDentalShareAuthentificationException ex)
				{
					// Only the exception types caught here are handled; any other one leaves this
					// async void method unhandled.
					SolverenMessageBox.Show("An error occurred retrieving WorkParams file from dentalshare." + Environment.NewLine +
						ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex), "Download error", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
				catch (WorkParamsSignatureMismatchException)
				{
					SolverenMessageBox.Show(ConfigBase.Translation["SignatureVerificationWorkParamsError"],
						ConfigBase.Translation["WorkParams.VerficationError.Title"],
						MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
				catch (System.InvalidOperationException ex)
				{
					SolverenMessageBox.Show("An error occurred retrieving WorkParams file from dentalshare." + Environment.NewLine +
						ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex), "Download error", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
				catch (System.IO.InvalidDataException ex)
				{
					SolverenMessageBox.Show("An error occurred creating material configuration data." + Environment.NewLine +
						ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex), "Correctness check error", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
				finally
				{
					_isDentalShareWorkParamsDownloading = false;
				}
			else if (CurrentWorkParamLocal != null)
			{
				// CurrentChanging only fires when leaving an entry, so the entry still selected is
				// checked again here.
				if (CurrentWorkParamLocal.IsMachineSelectionPossible
					&& !CurrentWorkParamLocal.AnyMachineSelected)
				{
					SolverenNotification.Show("DentalDB.MachineUserPreferencesKeepAtLeastOneSelected",
								"Error",
								MessageBoxImage.Warning,
								true);
					return;
				}

				try
				{
					// Opened read-only; EnableUnsignedWorkParams is passed through, and a
					// signature mismatch gets its own message below.
					paramsInfo = WorkParamsInfoHelper.FromFileReadOnly(CurrentWorkParamLocal.FileName, Config.ApplicationSettings.EnableUnsignedWorkParams);
				}
				catch (WorkParamsSignatureMismatchException)
				{
					SolverenMessageBox.Show(
						ConfigBase.Translation["SignatureVerificationWorkParamsError"],
						ConfigBase.Translation["WorkParams.VerficationError.Title"],
						MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
				catch (Exception ex)
				{
					// Any other failure is recorded as a session event with the file name before
					// it is shown to the user.
					string errorMessage = ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex);
					ErrorReporting.AddSessionEvent(string.Format("Error loading material configuration from file {0}.\r\n{1}", CurrentWorkParamLocal.FileName, errorMessage));

					SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("MaterialConfiguration.LocalLoadFailed", CurrentWorkParamLocal.FileName, errorMessage));
					return;
				}
			}

			// If storing the default fails the error is shown, the dialog stays open and nothing
			// else is saved.
			if (UseSelectionAsDefault)
			{
				try
				{
					WorkParamsInfoHelper.UpdateDefaultWorkParams(paramsInfo);
				}
				catch (Exception ex)
				{
					SolverenMessageBox.Show("An error occurred storing the material configuration as default." + Environment.NewLine +
						ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
			}
			// A failed preference save only warns; the dialog still closes with the loaded
			// configuration.
			if (!_mfSettings.Save(WorkParamsMachinePreferenceList.FileLocation))
			{
				SolverenNotification.Show("DentalDB.MachineUserPreferencesUpdateFailed",
					"Error",
					MessageBoxImage.Warning,
					true);
			}
			// Passing true tells the listener a selection was made and hands over the loaded info.
			OnRequestCloseView(true, paramsInfo);
		}

		/// <summary>
		/// Reads the backing fields. Because &amp;&amp; binds tighter than ||, the result is (valid
		/// dentalshare entry or valid local entry) and no download running; a dentalshare entry
		/// treated as empty disables OK, since the local selection is null then.
		/// </summary>
		private bool CanExecuteOk(object o)
		{
			// Local configuration has some selection at least
			var localConfigIsValid = _currentWorkParamLocal != null && !_currentWorkParamLocal.IsInitializationFailed;
			
			// Or using a configuration from DS
			return
				(_currentWorkParamDS != null && !IsWorkParamsToBeTreatedAsEmpty(_currentWorkParamDS) || localConfigIsValid)
				&& !_isDentalShareWorkParamsDownloading;
		}

		/// <summary>
		/// Null gives false; otherwise the raw hash is looked up in the configured list ignoring
		/// case.
		/// </summary>
		private bool IsWorkParamsToBeTreatedAsEmpty(WorkParamsDescriptor workParamDS)
		{
			return workParamDS != null
					&& Config.ApplicationSettings.DentalshareWorkParamsHashesTreatedAsNotSet.Contains(workParamDS.Hash_SHA256Raw, StringComparer.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Closes with no selection and null info.
		/// </summary>
		private void ExecuteCancel(object o)
		{
			OnRequestCloseView(false, null);
		}

		private bool CanExecuteCancel(object o)
		{
			return !_isDentalShareWorkParamsDownloading;
		}

		/// <summary>
		/// The list is cleared first, so a failed fetch leaves it empty and leaves the retrieved
		/// flag as it was.
		/// </summary>
		private void UpdateDentalShareWorkParamList()
		{
			DentalShareWorkParamList.Clear();

			List<WorkParamsDescriptor> workParamsList = null;
			try
			{
				workParamsList = DBDentalShareConnector.DentalShareHelper.Instance.GetWorkParamList();
			}
			catch (Exception ex)
			{
				SolverenNotification.Show(
					ConfigBase.Translation.StringFormat("DentalShare.UpdateMaterialConfigurationListFailed", ex.Message),
					"Error",
					MessageBoxImage.Warning,
					true);

				Trace.WriteLine("UpdateDentalShareWorkParamList:" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
				return;
			}

			foreach (var workParams in workParamsList)
			{
				DentalShareWorkParamList.Add(workParams);
			}
			_dentalshareWorkParamsWhereRetrieved = true;
		}

		/// <summary>
		/// Clearing the dentalshare selection through its setter also clears the local one, leaving
		/// no selection after logout.
		/// </summary>
		private void Logout(object o)
		{
			DBDentalShareConnector.DentalShareHelper.Instance.Logout();
			if (CurrentWorkParamDS != null)
			{
				CurrentWorkParamDS = null;
			}
		}

		/// <summary>
		/// On success the list is refreshed and the preselection applied again. On failure
		/// IsLoggedIn is cleared, and for a Windows security configuration problem the first button
		/// (index 0) opens troubleshooting.
		/// </summary>
		private void Instance_LoginFinished(Exception ex)
		{
			if (ex == null)
			{
				IsLoggedIn = true;
				UpdateDentalShareWorkParamList();

				// Select last selected after login
				SelectDefaultWorkParamsIfPossible();
			}
			else
			{
				IsLoggedIn = false;

				if (ex is DBDentalShareWindowsSecurityConfigurationException)
				{
					int selection = MultiMessageBox.Show("DentalShare.SecurityConfigurationProblem",
																								new string[] { "DentalShare.SecurityConfigurationProblem.Yes", "DentalShare.SecurityConfigurationProblem.No" });
					if (selection == 0)
					{
						DBDentalShareConnector.DentalShareHelper.Instance.OpenDentalShareTroubleshooting();
					}
				}
			}
		}

		/// <summary>
		/// Only the flag changes; the dentalshare list and selection are left as they are.
		/// </summary>
		private void Instance_LoggedOut()
		{
			IsLoggedIn = false;
		}

		#region IDisposable members

		/// <summary>
		/// Detaches only when dentalshare is active, matching the condition under which the
		/// constructor attached; the _disposed guard makes repeated calls harmless.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					if (IsDentalShareActive)
					{
						DentalShareHelper.Instance.LoginFinished -= Instance_LoginFinished;
						DentalShareHelper.Instance.LoggedOut -= Instance_LoggedOut;
					}
				}
				_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Standard dispose pattern: any finalizer is skipped once cleanup has run.
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
