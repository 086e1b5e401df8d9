/*
 * Connects the treatment controller to its view, to app-wide WPF commands, to implant-planning
 * file handlers and to DentalShare transfers. The constructor stores the model and view, registers
 * class-level command bindings and starts watching for implant-planning files. The three factory
 * methods cache one ImplantPlanningInfoHelper per project key, or per project and input file, and
 * hand out its handlers. Calling ActivateDentalShareImporter runs a one-time setup, downloads
 * projects with handlers attached only for that call, and processes the client's sent items. If
 * the current user used DentalShare before, it then imports from the download folder and may start
 * the external download client. Import events become DentalShareImportInfo records, treatment
 * imports, status updates and notifications; two registry-driven checks decide about credentials,
 * and shared flags keep setup and one subscription from repeating.
 */
namespace DentalDB.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Config = DentalDB.Config;

    using DataAccess;
    using DataAccess.Model;
    using DataAccess.Model.Treatment;


    using DentalConfig;
    using DentalConfig.Utils;
    using DentalConfigControl;

    using DentalDB;
    using DentalDB.Base.WorkParameters.Model.Materials;
    using DentalDB.Base.WorkParameters.Model.Treatment;
    using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;
    using DentalDB.DentalObjects;
    using DentalDB.DentalObjects.Controllers;
    using DentalDB.DentalObjects.Utils;
    using DentalDB.Import.Common;
    using DentalDB.Persister;
    using DentalDB.Persister.Loader;
    using DentalDB.Properties;
    using DentalDB.ToothWorkSelection.Controllers;
    using DentalDB.ToothWorkSelection.Views;
    using DentalDB.Utils;
    using DentalDB.Utils.ImplantPlanning;
    using DentalDB.Views;
    using DentalDB.Views.Interfaces;

    using DentalGUIHelper;


    using Microsoft.Win32;

    using MultiDiePlugin.Common;

    using WPFToothSelectionControlv2;

    using DBDentalShareConnector;
    using DBDentalShareConnector.Model;
    using DentalConfig.FileFilters;
    using DBDentalShareConnector.Transfer;
    using log4net;
    #region Controller

    public partial class TreatmentController : AbstractController, IToothWorkSelectionController, ITreatmentPresenter, IJobCustomInfoFieldHistoryProvider, IFilterCustomFunctionHandlerFactory
    {
        /// <summary>
        /// Reports changes to files that match "*" plus the implant-planning extension; its
        /// DirectoryContentAltered handler, attached at the end of the constructor, recomputes
        /// IsImplantPlanningFileAvailable.
        /// </summary>
        private FileSystemWatcherWrapper _implantPlanningFileSystemWatcher = new FileSystemWatcherWrapper("*" + KnownExtensions.ImplantPlanningExtension);
        private bool _isFirstStart = true;

        /// <summary>
        /// Keys are lower-cased, so paths that differ only in case share one helper. The
        /// three-argument Create uses "dir\id" and the four-argument one uses "dir\id||inputFile",
        /// so the two kinds of keys cannot collide.
        /// </summary>
        Dictionary<string, ImplantPlanningInfoHelper> _cache = new Dictionary<string, ImplantPlanningInfoHelper>();

        private ILog _logSI03 = LogManager.GetLogger("ScanImport03");

        /// <summary>
        /// Model and view are stored first because the view event handlers, InitView and the
        /// command handlers below all read them.
        /// </summary>
        public TreatmentController(LabModel model, ITreatmentView view)
        {
            this._model = model;
            this._treatmentView = view;

            // The production mode starts from the application settings and is pushed to the view
            // right away, so view and controller start in the same mode; launching stays disabled
            // until later code enables it.
            this.CurrentProductionMode = Config.ApplicationSettings.DefaultProductionMode;
            this._treatmentView.ProductionMode = this.CurrentProductionMode;
            this.CanClickLaunchButton = false;

            this._treatmentView.TreatmentTextualParameterValueChanged += this.TreatmentView_TreatmentTextualParameterValueChanged;
            this._treatmentView.PropertyChanged += this.TreatmentView_PropertyChanged;
            this._treatmentView.DieDescriptionChanged += this.TreatmentView_DieDescriptionChanged;

            // Change-tracking collections start empty for each new controller.
            this._changedValues = new Dictionary<string, object>();
            this._changedTreatmentValues = new HashSet<string>();
            this._changedCustomInfoValues = new HashSet<string>();

            // RegisterClassCommandBinding is static and targets typeof(Control), so these bindings
            // apply to every Control in the application, not only to this view. Constructing
            // another controller adds another set of bindings.
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(DentalDB.DentalObjects.Commands.NewTreatment, this.ExecuteCreateNewTreatment, this.CanExecuteCreateNewTreatment));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(DentalDB.DentalObjects.Commands.NewTreatmentFromiTero, this.ExecuteCreateNewTreatmentFromiTero, this.CanExecuteCreateNewTreatmentiTero));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(DentalDB.DentalObjects.Commands.NewTreatmentFromThreeM, this.ExecuteCreateNewTreatmentFromThreeM, this.CanExecuteCreateNewTreatmentThreeM));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(DentalDB.DentalObjects.Commands.NewTreatmentFromTrios, this.ExecuteCreateNewTreatmentFromTrios, this.CanExecuteCreateNewTreatmentTrios));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(DentalDB.DentalObjects.Commands.NewTreatmentFromE4D, this.ExecuteCreateNewTreatmentFromE4D, this.CanExecuteCreateNewTreatmentE4D));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(DentalDB.DentalObjects.Commands.SaveTreatment, this.ExecuteSaveTreatment, this.CanExecuteSaveTreatment));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(DentalDB.DentalObjects.Commands.LoadTreatment, this.ExecuteLoadTreatment, this.CanExecuteLoadTreatment));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(DentalDB.DentalObjects.Commands.PrintTreatment, this.ExecutePrintTreatment, this.CanPrint));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(DentalDB.DentalObjects.Commands.UploadTreatment, this.ExecuteUploadTreatment, this.CanExecuteUploadTreatment));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(DentalDB.DentalObjects.Commands.NetworkCopyingTreatment, this.ExecuteNetworkCopyingTreatment, this.CanExecuteNetworkCopyingTreatment));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(DentalDB.DentalObjects.Commands.DentalShareUploadTreatment, this.ExecuteDentalShareUploadTreatment, this.CanExecuteDentalShareUploadTreatment));
            // This binding and the last three below have no CanExecute handler, so WPF treats
            // these commands as executable whenever their binding is reached.
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(DentalDB.DentalObjects.Commands.ImportTreatment, this.ExecuteImportTreatment));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(DentalDB.DentalObjects.Commands.DuplicateTreatment, this.ExecuteDuplicateTreatment, this.CanExecuteDuplicateTreatment));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(DentalDB.DentalObjects.Commands.CloseApplication, this.ExecuteCloseApplication));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(DentalDB.DentalObjects.Commands.SwitchProductionMode, this.ExecuteSwitchProductionMode));
            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(DentalDB.DentalObjects.Commands.SwitchWorkParamsDB, this.ExecuteSwitchWorkParamsDB));

            // The view is initialised before the watcher handler is attached, so a watcher event
            // cannot run against an uninitialised view.
            this.InitView();
            _implantPlanningFileSystemWatcher.DirectoryContentAltered += _implantPlanningFileSystemWatcher_DirectoryContentAltered;
        }

        /// <summary>
        /// Creates the file-filter handler for a custom function id, matched without regard to
        /// case. A null id gives null. The helper is looked up or cached before the switch, so even
        /// "dicom" or an unknown id creates a cache entry. Example: dir "C:\Jobs\A", id "P7" gives
        /// key "c:\jobs\a\p7", and later calls with "c:\JOBS\A" reuse that helper. "dicom" builds a
        /// new DicomHelper on each call, which is not cached. Any other id returns null.
        /// </summary>
        public DentalConfig.FileFilters.IFilterCustomFunctionHandler Create(string customFunctionId, string projectDir, string projectId)
        {
            if (null != customFunctionId)
            {
                string infoKey = (projectDir+Path.DirectorySeparatorChar+ projectId).ToLowerInvariant();
                ImplantPlanningInfoHelper helper = null;
                 if (!_cache.ContainsKey(infoKey))
                {
                    helper = new ImplantPlanningInfoHelper(projectDir, projectId);
                    _cache.Add(infoKey, helper);
                }
                else
                {
                    helper = _cache[infoKey];
                }

                switch (customFunctionId.ToLowerInvariant())
                {
                    case "dicom":
                        return new DicomHelper(projectDir, projectId);
                    case "implantplanningregistrationobject":
                        return helper.GetRegistrationScanCustomFunctionHandler(); 
                    case "implantplanningopticalscan":
                        return helper.GetOpticalScanCustomFunctionHandler(); 
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as the three-argument overload, but the input file is part of the key.
        /// Example: "C:\Jobs\A", "P7", "scan1.stl" gives "c:\jobs\a\p7||scan1.stl", so each input
        /// file gets its own helper. This overload has no "dicom" case, so that id returns null
        /// here.
        /// </summary>
        public DentalConfig.FileFilters.IFilterCustomFunctionHandler Create(string customFunctionId, string projectDir, string projectId, string inputFile)
        {
            if (null != customFunctionId)
            {
                string infoKey = (projectDir + Path.DirectorySeparatorChar +projectId+"||"+ inputFile).ToLowerInvariant();
                ImplantPlanningInfoHelper helper = null;
                if (!_cache.ContainsKey(infoKey))
                {
                    helper = new ImplantPlanningInfoHelper(projectDir, projectId, inputFile);
                    _cache.Add(infoKey, helper);
                }
                else
                {
                    helper = _cache[infoKey];
                }

                switch (customFunctionId.ToLowerInvariant())
                {
                    case "implantplanningregistrationobject":
                        return helper.GetRegistrationScanCustomFunctionHandler();
                    case "implantplanningopticalscan":
                        return helper.GetOpticalScanCustomFunctionHandler();
                }
            }
            return null;
        }

        /// <summary>
        /// Both implant-planning ids share one singleton helper; null and all other ids give null.
        /// </summary>
        public DentalConfig.FileFilters.IFilterCustomFunctionHandlerHelper CreateHelper(string customFunctionId)
        {
            if (null != customFunctionId)
            {
                switch (customFunctionId.ToLowerInvariant())
                {
                    case "implantplanningregistrationobject":
                    case  "implantplanningopticalscan":
                        return ImplantPlanningInfoCustomFunctionHandlerHelper.Instance;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets IsImplantPlanningFileAvailable for the open treatment only. It returns at once
        /// while watching is disabled. It ignores events for any folder other than the current
        /// project folder; folder names are compared ignoring case but must otherwise match as
        /// strings. With no treatment, or a treatment whose RecordId is 0, the flag becomes false.
        /// </summary>
        void _implantPlanningFileSystemWatcher_DirectoryContentAltered(string workingDir)
        {
            if (!EnableWatchForImplantPlanningFiles)
            {
                return;
            }

            System.Diagnostics.Debug.WriteLine("_implantPlanningFileSystemWatcher_DirectoryContentAltered: " + DateTime.Now + " - " + workingDir);

            Treatment treatment = this._currentTreatment;
            if (treatment != null && treatment.RecordId != 0)
            {
                string projectPath = treatment.GetProjectAbsolutePath();
                if (!string.Equals(workingDir, projectPath, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                try
                {
                    // The folder is scanned again rather than trusting the event, so the flag
                    // reflects whether at least one matching file exists now; any IO error counts
                    // as none.
                    string[] ipFiles = Directory.GetFiles(projectPath, "*" + KnownExtensions.ImplantPlanningExtension);

                    IsImplantPlanningFileAvailable = ipFiles.Length > 0;
                }
                catch (System.Exception)
                {
                    IsImplantPlanningFileAvailable = false;
                }
            }
            else
            {
                IsImplantPlanningFileAvailable = false;
            }
        }

        /// <summary>
        /// Each call adds another LoggedIn subscription, so OnLoggedInToDentalShare runs once per
        /// call made. The failure listener is guarded by a flag shared with
        /// ActivateDentalShareImporter, so it is attached at most once.
        /// </summary>
        public void ActivateDentalShareWorkParamsWatcher()
        {
            InitAndSetupDentalshareOnce();
            DentalShareHelper.Instance.LoggedIn += OnLoggedInToDentalShare;
            if (!_isDentalShareConversationCreationFailedListenenerAttached)
            {
                _isDentalShareConversationCreationFailedListenenerAttached = true;
                ConversationManager.Instance.ConversationCreationFailed += OnDentalshareConversationCreationFailed;
            }
        }

        /// <summary>
        /// Shows a warning built from a translated format string, the conversation's thread GUID
        /// and the error message.
        /// </summary>
        private void OnDentalshareConversationCreationFailed(Conversation conversation, string errormessage)
        {
            SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("DentalShare.ConversationCreationFailed",
                conversation.ThreadGuid, errormessage), 
                ConfigBase.Translation["Warning"],
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// After login, refreshes the default material configuration from DentalShare when it
        /// changed there, and starts an import from the download folder, but only if the download
        /// client needs no credentials and a dentalshare account was used before for this user.
        /// </summary>
        private async void OnLoggedInToDentalShare()
        {
            // The download client is imported on every login, before the credential and prior-use
            // checks. The method has no await, so it runs to the end synchronously.
            ImportDentalShareDownloadClient();
            if (!AskForCredentialsForDentalshareDownloadClient() && WasDentalshareEverUsedOnThisPCUnderCurrentUser)
            {
                // The import reads from the download folder saved in the download settings, not
                // from the connector's DownloadDir used by ActivateDentalShareImporter.
                string downloadDir = DownloadFolderSettings.GetSetting().DownloadFolder;
                DBDentalShareConnector.PMSDentalshareImport importer = PMSDentalshareImport.Instance;
                importer.ImportFolder = downloadDir;
                importer.ImportNow();
            }
        }

        /// <summary>
        /// Returns true when the download client needs credentials entered. It returns true if the
        /// registry key is missing. It also returns true when a credential preference is set but
        /// AutoLogin or AutoPassw is missing, or when no preference is set and the helper cannot
        /// log in. Example: UseDentalCadCred "1" with AutoLogin present but no AutoPassw gives
        /// true; no UseDentalCadCred with CanLogin true gives false. Registry errors are logged and
        /// give false.
        /// </summary>
        private bool AskForCredentialsForDentalshareDownloadClient()
        {
            bool ret = false;

            try
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(REGISTRY_DENTALSHARE_DOWNLOAD_BASEKEY))
                {
                    if (rk == null)
                    {
                        return true; //Download client is never used
                    }
                    // A missing value reads as null and, like "x", counts as "not specified".
                    string savedCred = rk.GetValue("UseDentalCadCred", null)?.ToString();
                    bool useNotSpecified = (savedCred == null || "x".Equals(savedCred));
                    if (
                        (!useNotSpecified &&
                            (rk.GetValue("AutoLogin") == null || rk.GetValue("AutoPassw") == null)
                        )
                        ||
                        (useNotSpecified &&
                         (!DentalShareHelper.Instance.CanLogin)
                        ))
                    {
                        return true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                _logDSI.Error("AskForCredentialsForDentalshareDownloadClient:Error checking registry", ex);
            }
            return ret;
        }

        /// <summary>
        /// Returns true when the current user appears to have a DentalShare account for the
        /// download client. This is not the negation of
        /// AskForCredentialsForDentalshareDownloadClient: without the registry key, the result
        /// depends only on whether the helper has a username. Each read opens the registry again.
        /// </summary>
        private bool WasDentalshareEverUsedOnThisPCUnderCurrentUser
        {
            get
            {
                bool ret = false;

                try
                {
                    using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(REGISTRY_DENTALSHARE_DOWNLOAD_BASEKEY))
                    {
                        if (rk != null)
                        {
                            object savedCredObj = rk.GetValue("UseDentalCadCred", null);

                            bool useNotSpecified =
                                (savedCredObj == null || "x".Equals(savedCredObj.ToString()));
                            // && binds tighter than ||, so this reads (set preference with both
                            // AutoLogin and AutoPassw) or (no preference and a non-empty
                            // username).
                            if (!useNotSpecified &&
                                (rk.GetValue("AutoLogin") != null && rk.GetValue("AutoPassw") != null)
                                ||
                                (useNotSpecified && !string.IsNullOrEmpty(DentalShareHelper.Instance.Username)))
                            {
                                ret = true; //Download client dentalshare account is specified
                            }
                        }
                        else
                        {
                            ret = !string.IsNullOrEmpty(DentalShareHelper.Instance.Username);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Registry errors are logged and the property reads false, which skips the
                    // download-folder import and client start in ActivateDentalShareImporter.
                    _logDSI.Error("WasDentalshareEverUsedOnThisPCUnderCurrentUser:Error checking registry", ex);
                }
                return ret;
            }
        }


        /// <summary>
        /// Runs its body only once per controller. The flag is set before any work, so a failure
        /// after it does not cause a retry on the next call.
        /// </summary>
        private void InitAndSetupDentalshareOnce()
        {
            if (_isDentalshareSetUp)
            {
                return;
            }
            _isDentalshareSetUp = true;
            // The device id is only assigned when a real dongle is present; otherwise
            // DentalShareUpload.DID keeps whatever value it had.
            var dongle = ToothSelectionControl.GetDongle();
            if (dongle != null && dongle != Dongle.NoDongle)
            {
                DentalShareUpload.DID = dongle.SerialHex;
            }
            DentalShareUpload.ConfigFile = Config.ApplicationSettings.DentalShareUploadButton.ConfigFileFullName;
            // The controller itself is handed to DentalShareUpload as its implant-planning file
            // helper.
            DentalShareUpload.ImplantPlanningFileHelper = this;
        }


        #region DentalShareHandling

        /// <summary>
        /// Downloads pending projects with the import handlers attached just for that call, then
        /// processes the sent items once the download-client folder is known. When DentalShare was
        /// used before on this PC by the current user, it then also watches the download directory
        /// and starts the external download client.
        /// </summary>
        public async void ActivateDentalShareImporter()
    {
        // The notification controller gets this controller before any import event can reach the
        // handlers below.
        InitAndSetupDentalshareOnce();
        DentalShareNotificationController.Controller = this;

        // The sent-items folder lookup is started before the download; whether it has finished is
        // checked only after the download returns.
        Task<string> dirPathAwaited = DentalShareDirWatcher.DetermineDentalShareDownloadClientSentItems();
        var dentalShareHelperInstance = DBDentalShareConnector.DentalShareHelper.Instance;
        // These handlers are attached only for DownloadDentalProjects and detached in the finally
        // block, so events from later downloads do not reach this controller through these
        // subscriptions.
        dentalShareHelperInstance.DentalProjectConflictResolvingRequired += DentalShareDentalProjectConflictResolvingRequired;
        dentalShareHelperInstance.DentalProjectImportFailed += DentalShareDentalProjectImportFailed;
        dentalShareHelperInstance.DentalProjectImported += DentalShareDentalProjectImported;
        ConversationManager.Instance.StatusUpdated += Instance_ProjectStatusUpdated;
        try
        {
            _logDSI.Debug("Calling dentalShareHelperInstance.DownloadDentalProjects(false);");
            _logDSI.Debug(
                string.Format(@"DBDentalShareConnector thread id {0}, Main thread id {1}",
                    Thread.CurrentThread.ManagedThreadId,
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread.ManagedThreadId));
            // Errors from the download are logged at debug level only, and the method carries on
            // to the sent-items step.
            dentalShareHelperInstance.DownloadDentalProjects(false);
        }
        catch (Exception ex)
        {
            _logDSI.Debug("An error occurred durring DentalShare import. ", ex);
        }
        finally
        {
            dentalShareHelperInstance.DentalProjectImported -= DentalShareDentalProjectImported;
            dentalShareHelperInstance.DentalProjectImportFailed -= DentalShareDentalProjectImportFailed;
            dentalShareHelperInstance.DentalProjectConflictResolvingRequired -= DentalShareDentalProjectConflictResolvingRequired;
            ConversationManager.Instance.StatusUpdated -= Instance_ProjectStatusUpdated;
        }

        // A finished lookup is used directly; otherwise the callback overload runs a second lookup
        // and processes its result. In both branches LoggedOn is subscribed before processing,
        // once per call. Reading Result of a faulted task throws.
        if (dirPathAwaited.IsCompleted)
        {
            System.Diagnostics.Debug.WriteLine("dirPathAwaited.IsCompleted");
            dentalShareHelperInstance.LoggedOn += LoggedOnFromDentalShareClient;
            DentalShareDirWatcher.ProcessSentItems(dirPathAwaited.Result);
        }
        else
        {
            System.Diagnostics.Debug.WriteLine("!dirPathAwaited.IsCompleted");
            DentalShareDirWatcher.DetermineDentalShareDownloadClientSentItems(
                (Task<string> task) =>
                {
                    dentalShareHelperInstance.LoggedOn += LoggedOnFromDentalShareClient;
                    System.Diagnostics.Debug.WriteLine("DetermineDentalShareDownloadClientSentItems calling ProcessSentItems");
                    DentalShareDirWatcher.ProcessSentItems(task.Result);
                });
        }

            // Everything below depends on prior DentalShare use by the current Windows user, as
            // read from the registry.
            if (WasDentalshareEverUsedOnThisPCUnderCurrentUser)
            {
                String fileDir = DBDentalShareConnector.Config.ApplicationSettings.DownloadDir;
                // An empty download path, or a folder that cannot be created, shows a message and
                // ends the method before any handler is attached or the client starts.
                if (String.IsNullOrEmpty(fileDir))
                {
                    DentalConfig.SolverenMessageBox.Show("DentalShare download path could not be determined");
                    return;
                }

                if (!Directory.Exists(fileDir))
                {
                    try
                    {
                        Directory.CreateDirectory(fileDir);
                    }
                    catch (Exception ex)
                    {
                        DentalConfig.SolverenMessageBox.Show("DentalShare download directory could not be created:" + fileDir + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                        return;
                    }
                }

                // These subscriptions on the import singleton and the helper are not removed in
                // this method, so each call adds another set and each event then runs the handlers
                // that many times.
                DBDentalShareConnector.DentalShareImport.Instance.DentalProjectImported += new EventHandler<DBDentalShareConnector.DentalProjectImportedEventArgs>(DentalShareDentalProjectImported);
                DBDentalShareConnector.DentalShareImport.Instance.DentalProjectImportFailed += new EventHandler<DBDentalShareConnector.DentalProjectImportFailedEventArgs>(DentalShareDentalProjectImportFailed);
                DBDentalShareConnector.DentalShareImport.Instance.DentalProjectConflictResolvingRequired += new EventHandler<DBDentalShareConnector.DentalProjectConflictResolvingRequiredEventArgs>(DentalShareDentalProjectConflictResolvingRequired);
                DBDentalShareConnector.DentalShareHelper.Instance.ProjectStatusUpdated += new DBDentalShareConnector.ProjectStatusUpdatedHandler(Instance_ProjectStatusUpdated);
                if (!_isDentalShareConversationCreationFailedListenenerAttached)
                {
                    _isDentalShareConversationCreationFailedListenenerAttached = true;
                    DBDentalShareConnector.ConversationManager.Instance.ConversationCreationFailed += OnDentalshareConversationCreationFailed;
                }

                // Imports whatever the download client has placed in the download folder.
                DBDentalShareConnector.DentalShareImport.Instance.ImportDentalProjectsFromDentalShare(fileDir);


                String downloadClientPath = Config.ApplicationSettings.DentalShareDownloadClient;
                if (WasDentalshareEverUsedOnThisPCUnderCurrentUser)
                {
                    if (!String.IsNullOrEmpty(downloadClientPath))
                    {
                        {
                            // A relative client path is resolved against the startup folder.
                            // Example: "Client\dl.exe" becomes StartupPath\Client\dl.exe, and the
                            // process name checked is "dl".
                            if (!Path.IsPathRooted(downloadClientPath))
                                downloadClientPath = Path.Combine(System.Windows.Forms.Application.StartupPath, downloadClientPath);

                            String procName = Path.GetFileNameWithoutExtension(downloadClientPath);
                            Process[] runningProcesses = new Process[0];
                            // If running processes cannot be listed, the error is logged and the
                            // client is not started.
                            try
                            {
                                runningProcesses = System.Diagnostics.Process.GetProcessesByName(procName);
                            }
                            catch (Exception ex)
                            {
                                TreatmentController._logDSI.ErrorFormat("An error occurred while getting dentalshare download process {0}. {1} ", procName, ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                                return;
                            }

                            // The client is started only when no process with that name runs, so
                            // an already running client is never duplicated.
                            if (runningProcesses.Length == 0)
                            {
                                // Decides whether the client is started with "-login" and receives
                                // credentials on standard input.
                                Boolean dsShouldStoreCredentials = AskForCredentialsForDentalshareDownloadClient();

                                DentalConfig.ErrorReporting.AddSessionEvent("ActivateDentalShareImporter starts process...");
                                Process proc;
                                ProcessStartInfo pi = new ProcessStartInfo();
                                pi.FileName = downloadClientPath;
                                pi.WindowStyle = ProcessWindowStyle.Hidden;
                                pi.Arguments = "-intray";
                                // Without a real dongle the method returns before starting
                                // anything. Otherwise the arguments become "-intray -dongle
                                // <serial hex>".
                                var dongle = ToothSelectionControl.GetDongle();
                                if (dongle == null || dongle == Dongle.NoDongle)
                                    return;
                                pi.Arguments += String.Format(" -dongle {0}", dongle.SerialHex);
                                if (dsShouldStoreCredentials)
                                {
                                    // A login is needed when no login data is stored, or when
                                    // stored data fails verification; the dialog is shown only
                                    // then.
                                    Boolean needToLogin = true;
                                    if (DBDentalShareConnector.DentalShareHelper.Instance.IsLoginDataPresent)
                                    {
                                        needToLogin = !await DBDentalShareConnector.DentalShareHelper.Instance.VerifyCredentials();
                                    }
                                    if (needToLogin)
                                    {
                                        DBDentalShareConnector.DentalShareHelper.Instance.ShowLoginDialog(null, DentalConfig.ConfigBase.Translation["Dentalshare.DownloadClient.CredentialsRequired"], false);
                                        // If the user still is not logged in after the dialog, a
                                        // warning is shown and the client is not started at all.
                                        if (!DBDentalShareConnector.DentalShareHelper.Instance.IsLoggedIn)
                                        {
                                            SolverenNotification.Show("Dentalshare.DownloadClient.NoCredentialsProvided", "Warning");
                                            dsShouldStoreCredentials = false;
                                            return;
                                        }
                                    }
                                }
                                if (dsShouldStoreCredentials)
                                {
                                    // Redirecting standard input requires UseShellExecute to be
                                    // false; the credentials are passed through that pipe.
                                    pi.Arguments += " -login";
                                    pi.UseShellExecute = false;
                                    pi.RedirectStandardInput = true;
                                }
                                try
                                {
                                    proc = Process.Start(pi);
                                    if (dsShouldStoreCredentials)
                                    {
                                        // Username and password go to the client as two UTF-8
                                        // lines. Disposing the writer closes the client's standard
                                        // input, which marks the end of the input.
                                        using (StreamWriter input = new StreamWriter(proc.StandardInput.BaseStream, Encoding.UTF8))
                                        {
                                            input.WriteLine(DBDentalShareConnector.DentalShareHelper.Instance.Username);
                                            input.WriteLine(DBDentalShareConnector.DentalShareHelper.Instance.Password);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A start failure is logged and shown as an error
                                    // notification; the method then ends normally.
                                    TreatmentController._logDSI.ErrorFormat("An error occurred while starting dental share download process {0}. {1}", downloadClientPath, ex);
                                    DentalGUIHelper.SolverenNotification.Show("Dentalshare.DownloadClientStartupError", "Error", MessageBoxImage.Error, true);
                                }
                            }
                        }
                    }
                }
            }
    }

        /// <summary>
        /// After a log-on to DentalShare the download client's sent items are looked up again and
        /// processed.
        /// </summary>
        private void LoggedOnFromDentalShareClient()
        {
            // Uses the callback overload, so the sent items are processed once the folder lookup
            // finishes.
            DentalShareDirWatcher.DetermineDentalShareDownloadClientSentItems(
                (Task<string> task) => DentalShareDirWatcher.ProcessSentItems(task.Result));
        }

        /// <summary>
        /// Stores the new status id on the treatment with this project GUID.
        /// </summary>
        private void Instance_ProjectStatusUpdated(System.Guid projectGuid, string statusInfoId)
        {
            DAOFactory.TreatmentDAO.UpdateDentalshareStatus(projectGuid, statusInfoId);
        }

        private void DentalShareDentalProjectConflictResolvingRequired(object sender, DentalProjectConflictResolvingRequiredEventArgs e)
    {
        // A conflict becomes a warning entry with the translated "data already exists" text. The
        // connector's callback is passed on as ConflictResolveAction, so the notification list can
        // start the resolution.
        DentalShareImportInfo tii = new DentalShareImportInfo();
        tii.Domain = e.Domain;
        tii.ImportState = ImportState.Warning;
        tii.ProjectName = e.ProjectName;
        tii.UserName = e.UserName;
        tii.UpdateTime = DateTime.Now;
        tii.ErrorsAndWarnings = ConfigBase.Translation["DentalDB.Import.Error.DataAlreadyExists"];
        tii.ConflictResolveAction = e.Callback;

        DentalShareNotificationController.AddProject(tii);
    }

    /// <summary>
    /// Given to ImportTreatmentSettings.CreateForDentalShare so import messages reach the
    /// DentalShare notification list.
    /// </summary>
    private void PropagateMessageToUserDentalShareProjectImport(ImportInfo tii)
    {
        this.DentalShareNotificationController.AddProject(tii);
    }

    /// <summary>
    /// Import failures are shown by the notification controller, not logged here.
    /// </summary>
    private void DentalShareDentalProjectImportFailed(object sender, DentalProjectImportFailedEventArgs e)
    {
        this.DentalShareNotificationController.ShowError(e.Error);
    }

    private void DentalShareDentalProjectImported(object sender, DentalProjectImportedEventArgs e)
    {
            // Expects a non-null e. A null FileList means nothing to import; only a message with
            // the storage path is shown.
            _logDSI.Debug("DentalShareDentalProjectImported e!=null=" + (e != null));
            if (e.FileList != null)
            {
                _logDSI.DebugFormat("Processing data retrieved from dentalshare from {0}@{1}. Path: {2}", e.UserName, e.Domain, e.ProjectPath);
                // Project files are matched by extension ignoring case, so "A.DENTALPROJECT"
                // counts. All projects in the transfer share one import info.
                List<string> includedDentalProjectNames =
                    e
                    .FileList
                    .Where(fn => (".dentalProject".Equals(Path.GetExtension(fn), StringComparison.InvariantCultureIgnoreCase)))
                    .ToList();
                DentalShareImportInfo tii = new DentalShareImportInfo();
                tii.UserName = e.UserName;
                tii.UpdateTime = System.DateTime.Now;
                tii.Domain = e.Domain;
                tii.ProjectName = e.ProjectName;
                tii.ProjectPath = e.ProjectPath;
                tii.TransferedFiles = e.FileList;
                tii.ProjectGUID = e.ProjectGUID;

                // Starts true and is only ANDed, so it stays true when there is no metadata file
                // or none loads. It turns false once any loaded metadata is not a response, lists
                // files, or has no status update. Example: a single response with an empty file
                // list and a status update keeps it true.
                bool hasOnlyUpdateAndNoDentalProject = true;
                var metadataFiles =
                    e
                    .FileList
                    .Where(f => (".transfermetadata".Equals(Path.GetExtension(f), StringComparison.InvariantCultureIgnoreCase)));

                DentalshareTransferMetadata trMetaData;
                foreach (string metadataFile in metadataFiles)
                {
                    trMetaData = null;
                    try
                    {
                        // Metadata that fails to load, or loads as null, is skipped and leaves the
                        // flag and the conversations unchanged.
                        trMetaData = DentalshareTransferMetadata.Load(metadataFile);
                    }
                    catch (Exception ex)
                    {
                        _logDSI.ErrorFormat("An error occurred loading transfermetadata {0} in DentalShareDentalProjectImported. {1}", metadataFile, ex);
                        continue;
                    }

                    if (trMetaData == null)
                    {
                        continue;
                    }

                    hasOnlyUpdateAndNoDentalProject = hasOnlyUpdateAndNoDentalProject &&
                        trMetaData.IsResponse &&
                            ((trMetaData.FileList == null)
                             ||
                             (!trMetaData.FileList.Any())
                            ) &&
                        trMetaData.StatusUpdateSpecified;
                    // Every loaded metadata file is registered with the conversation manager
                    // before any receipt is sent.
                    ConversationManager.Instance.AddOrCreateConversation(trMetaData, e.ProjectPath, e.ProjectName, onDemand: false);

                    // A receipt with process steps is sent only for new bidirectional requests
                    // that name a service; a failed send is logged and processing goes on.
                    if (trMetaData.IsSentUsingBidirectionalFormat && !trMetaData.IsResponse
                                && trMetaData.RequestedServiceSpecified)
                    {
                        try
                        {
                            DentalShareHelper.Instance.SendConfirmationReceiptWithProcessSteps(
                                e.ProjectPath,
                                e.ProjectName,
                                trMetaData.ThreadGUID,
                                trMetaData.ProjectGUID,
                                trMetaData.Sender,
                                trMetaData.RequestedService);
                        }
                        catch (Exception ex)
                        {
                            _logDSI.ErrorFormat("An error occurred while sending confirmation receipt for project {0}. {1}", e.ProjectGUID, ex);
                        }
                    }


                    if (!trMetaData.IsSentUsingBidirectionalFormat)
                    {
                        _logDSI.WarnFormat("Received case created using unidirectional dentalshare client/format: {0}", metadataFile);
                    }
                }

                try
                {
                    // Read after every metadata file has gone to the conversation manager. On
                    // failure LastStatus is left unset, which later skips the database status
                    // update.
                    tii.LastStatus = ConversationManager.Instance.GetLastConversationStatus(e.ProjectPath);
                }
                catch (Exception ex)
                {
                    _logDSI.Error("An error occurred determining last status for job shared over dentalshare", ex);
                    //just log, if it doesn't work, the status won't be shown from the transfermetadata
                }


                _logDSI.Debug("DentalShareImportInfo created");
                if (includedDentalProjectNames.Count > 0)
                {
                    _logDSI.Info("dentalprojects detected");
                    foreach (string currDentalProjectName in includedDentalProjectNames)
                    {
                        _logDSI.InfoFormat("Processing project {0} from path {1}", currDentalProjectName, e.ProjectPath);
                        // Project names from the file list are combined with ProjectPath to form
                        // the path handed to the import.
                        string currDentalProjectFileName = System.IO.Path.Combine(e.ProjectPath, currDentalProjectName);
                        ImportTreatmentSettings tis = null;
                        try
                        {
                            tis = ImportTreatmentSettings.CreateForDentalShare(
                                currDentalProjectFileName,
                                tii,
                                true,
                                this._model,
                                PropagateMessageToUserDentalShareProjectImport);
                        }
                        catch(Exception ex)
                        {
                            if (_logDSI.IsErrorEnabled)
                            {
                                _logDSI.ErrorFormat("An error occurred creating import settings for dentalshare and project {0}. {1}", currDentalProjectFileName, ex);
                            }
                            // A project whose settings cannot be built is skipped; the remaining
                            // projects in this transfer are still imported.
                            continue;
                        }
                        _logDSI.Debug("Calling ImportTreatmentFromPath");
                        ImportTreatmentFromPath(tis);
                        _logDSI.Debug("ImportTreatmentFromPath finished");
                    }
                }
                else //data without dentalproject
                {
                    // Without a project file, the status is written to the database only when the
                    // transfer has a project GUID and a non-empty last status. The treatment is
                    // then marked unread and saved; any error is logged.
                    if (tii.ProjectGUID != null && !string.IsNullOrEmpty(tii.LastStatus))
                    {
                        try
                        {
                            Treatment t = DAOFactory.TreatmentDAO.GetTreatmentByProjectGUID(tii.ProjectGUID.Value);
                            t.DentalshareStatus = tii.LastStatus;
                            t.IsUnread = true;                            
                            SaveImportedTreatment(new DBTreatmentSaver(), t);
                        }
                        catch (Exception ex)
                        {
                            _logDSI.Error("An error occurred while updating dentalshare status in db", ex);
                        }
                    }

                    //Just a transfer with updateStatus, e.g.
                    _logDSI.Info("data without dentalproject arrived");
                    // The notification is suppressed only when the transfer was purely a status
                    // update and the configuration omits notices for such updates.
                    tii.ProjectState = ProjectState.Normal;
                    NotifyUserOnProjectDataArrived(tii,
                        suppressUserNotification: hasOnlyUpdateAndNoDentalProject && Config.ApplicationSettings.DentalshareOmitNotificationForStatusUpdatesWithoutAttachment);
                }
            }
            else
            {
                SolverenMessageBox.Show(string.Format("Project {0} from user {1}@{2} was stored under {3}", e.ProjectName, e.UserName, e.Domain, e.ProjectPath));
            }
        }

    /// <summary>
    /// Finds the treatment for arriving data and, unless suppressed, adds the info to the
    /// notification list. A project GUID takes precedence; otherwise the first project file in the
    /// folder is loaded. The folder listing runs before any guard, so a missing ProjectPath throws
    /// to the caller.
    /// </summary>
    void NotifyUserOnProjectDataArrived(DentalShareImportInfo dentalShareInfo, bool suppressUserNotification)
    {
        if (dentalShareInfo == null)
        {
            return;
        }

        string[] dentalProjectPathNames = System.IO.Directory.GetFiles(dentalShareInfo.ProjectPath, "*.dentalproject");
        Treatment t = null;
        string errMsg = "";
        string f;
        if (dentalShareInfo.ProjectGUID != null)
        {
            try
            {
                // A failed GUID lookup is logged and ends the method without a notification.
                t = DAOFactory.TreatmentDAO.GetTreatmentByProjectGUID(dentalShareInfo.ProjectGUID.Value);
            }
            catch (Exception ex)
            {
                if (_logDSI.IsErrorEnabled)
                {
                    _logDSI.ErrorFormat("An error occurred while getting treatment from guid {0}. {1}", dentalShareInfo.ProjectGUID.Value, ex);
                }
                return;
            }
        }
        else if (dentalProjectPathNames.Length > 0)
        {
            // Only the first file returned is used; Directory.GetFiles does not guarantee any
            // order.
            f = dentalProjectPathNames[0];
            try
            {
                DentalProjectLoader loader = new DentalProjectLoader();
                string lookFor = dentalShareInfo.UserName + "@" + dentalShareInfo.Domain;
                // The laboratory is looked up by the name "user@domain". Zero or several matches
                // end the method silently, so the loader always gets exactly one laboratory.
                IList<Laboratory> candidates = DAOFactory.LaboratoryDAO.FindByName(lookFor);
                Laboratory lab2Use = null;
                if (candidates.Count == 1)
                {
                    lab2Use = candidates[0];
                }
                else
                {
                    return;
                }
                // The chooser ignores the import infos and always returns that laboratory.
                Func<DentalProjectImportInfos, Laboratory> labChooser = importInfos => lab2Use;
                    
                // The loader appends its messages to errMsg through the ref parameter; an
                // exception adds its expanded text as well.
                t = loader.LoadTreatment(f,
                    labChooser,
                    this.GetTreatmentByOptions,
                    this._model.DefaultLaboratory,
                    ref errMsg);
            }
            catch (Exception ex)
            {
                if (_logDSI.IsErrorEnabled)
                {
                    _logDSI.Error(ex);
                }
                errMsg += Environment.NewLine + DentalDB.DentalObjects.Utils.Utils.ExpandExceptionMessage(ex);
            }

            if (t == null)
            {
                if (_logDSI.IsErrorEnabled)
                {
                    _logDSI.ErrorFormat("NotifyUserOnProjectDataArrived error: {0}. Error {1}", f, errMsg);
                }
                return;
            }
            else
            {
                // The loaded object is replaced by the stored treatment with the same date,
                // practice id and tray number, so the notice carries that record's RecordId. If
                // that lookup finds nothing, no notice is added. Any loader messages are still
                // shown even when loading succeeded.
                t = this.GetTreatmentByOptions(t.Date, t.Practice.Id, t.TrayNo);
                if (!string.IsNullOrEmpty(errMsg))
                {
                    SolverenNotification.Show(errMsg, DentalConfig.ConfigBase.Translation["Warning"], MessageBoxImage.Information, true);
                }
            }
        }

        if (t != null)
        {
            // The notice points at the treatment by id and is shown as a normal import.
            dentalShareInfo.TreatmentId = t.RecordId;
            dentalShareInfo.ImportState = ImportState.Normal;
            if (!suppressUserNotification)
            {
                this.DentalShareNotificationController.AddProject(dentalShareInfo);
            }
        }
    }

        #endregion DentalShareHandling

        #region Private and Protected Members

        private IDictionary<string, ToothWorkParams> _toothWorkFormList = new Dictionary<string, ToothWorkParams>();
        private Dictionary<WorkDefinition, CustomWorkDefinition> _persistedCWDCache = new Dictionary<WorkDefinition, CustomWorkDefinition>();
        private DataAccess.Model.Practice _persistedCWDCachePractice;
        private Dictionary<TextualParameter, ParamTextValue> _projectTextualParameterCache = new Dictionary<TextualParameter, ParamTextValue>();
        private ProductionModes _currProductionMode = ProductionModes.Normal;
        private IDictionary<string, CustomWorkDefinition> _customDefinitions = new Dictionary<string, CustomWorkDefinition>();
        /// <summary>
        /// These three maps hold pending values per Practice, keyed by string, as numbers, textual
        /// parameter values and plain strings.
        /// </summary>
        Dictionary<DentalDB.DataAccess.Model.Practice, Dictionary<string, Double>> _uncommittedChangesNumeric = new Dictionary<DataAccess.Model.Practice, Dictionary<string, Double>>();
        Dictionary<DentalDB.DataAccess.Model.Practice, Dictionary<string, ParamTextValue>> _uncommittedChangesTextual = new Dictionary<DataAccess.Model.Practice, Dictionary<string, ParamTextValue>>();
        Dictionary<DentalDB.DataAccess.Model.Practice, Dictionary<string, string>> _uncommittedChangesDependentTextual = new Dictionary<DataAccess.Model.Practice, Dictionary<string, string>>();

        #endregion Private and Protected Members
        
        Dictionary<String, HistoryManager> _historyManagerList = new Dictionary<string, HistoryManager>();

        IList<Material> _lastUsedMaterialForTreatment = new List<Material>();

        /// <summary>
        /// Random.Next excludes its upper bound, so each controller draws a six-digit number from
        /// 100000 to 999998.
        /// </summary>
        int uniqueId = new Random().Next(100000, 999999);

    }

    #endregion Controller
}
