using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using DentalDB.DataAccess.DAO.ToothWork;
using DentalConfig.Utils;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.DAO.Treatment;
using DentalDB.ToothWorkSelection.Controllers;
using DentalDB.ToothWorkSelection.Models;
using DentalGUIHelper;
using System.Windows;
using DentalConfig;
using DentalDB.ToothWorkSelection.Models.Teeth;
using DentalDB.DataAccess.ORManager;
using DentalDB.DataAccess.Filter;
using DentalDB.DataAccess.DAO.Laboratory;
using DentalDB.DentalObjects.ToothWork;
using DentalDB.DentalObjects.Items;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Controllers;
using DentalDB.ScanImport01;
using DentalDB.Import.iTero;
using DentalDB.Import.Common;
using DentalDB.Persister.Persisters;
using DentalDB.DataAccess.DAO.ScannerCredential;
using WPFToothSelectionControlv2;
using DentalDB.DataAccess.DAO.Customer;
using DentalDB.Controllers.TreatmentState;
using log4net;
using DentalDB.Persister.Common;
using DentalDB.DataAccess.DAO.Doctor;
using DentalDB.DataAccess.Model.Users;
using DentalDB.DataAccess.DAO.CustomerPackage;
using DentalDB.Model;
using DentalDB.DentalObjects.Utils;
using DentalDB.DataAccess.Model.ToothWork;
using DentalDB.ScanImport02;
using DentalDB.ScanImport04;
using DentalDB.DataAccess.Model.Construction.Construction;
using DentalDB.DataAccess.Model.Customer;
using DentalDB.View.ScanImport;
using DentalDB.DataAccess.Model.Mount;
using DentalDB.ThreeM;
using PdfTools;
using DentalDB.DataAccess.Import;
using DentalDB.Persister.Import;
using DentalDB.CustomInfoFields;
using System.Threading.Tasks;
using ProcessControl;
using MultiDiePlugin.Common;
using DentalDB.Utils.Duplicate;
using DentalDB.Trios;
using DentalDB.Resources;
using System.Printing;
using DentalDB.DataAccess.DAO.CustomImportField;
using DentalDB.DataAccess.Model.CustomImportField;
using DentalDB.DataAccess.DAO.Material;
using DentalConfig.FileFilters;

namespace DentalDB.Controllers
{
    public partial class TreatmentController : 
        AbstractController, 
        IToothWorkSelectionController,
        DentalDB.Import.Common.ITreatmentPresenter,
        DentalDB.Views.Interfaces.IJobCustomInfoFieldHistoryProvider,
        IFilterCustomFunctionHandlerFactory
    {
        #region Logger's

        private static log4net.ILog _logDSI = LogManager.GetLogger("DentalShareImport");
        private static log4net.ILog _logImport = LogManager.GetLogger("DentalProjectImport");
        private static readonly String REGISTRY_DENTALSHARE_DOWNLOAD_BASEKEY = @"Software\DentalShare\DentalShareDownload";
        private static readonly log4net.ILog _logSI01 = LogManager.GetLogger("ScanImport01");
        private static readonly log4net.ILog _logSI02 = LogManager.GetLogger("ScanImport02");
        private static readonly log4net.ILog _logSI04 = LogManager.GetLogger("ScanImport04");
        private static readonly log4net.ILog _logDPAI = LogManager.GetLogger("DentalProjectAutoImport");

        #endregion
        public class DentalShareImportInfo : ImportInfo
        {
            public String UserName { get; internal set; }
            public String Domain { get; internal set; }
            public String ProjectName { get; internal set; }
            public Guid? ProjectGUID { get; internal set; }
            public DateTime UpdateTime { get; internal set; }
            public override string Id { get { return String.Format("{0}@{1}@{2}", UserName, Domain, ProjectName); } }
            public String ErrorsAndWarnings { get { return Error; } set { Error = value; } }
            public String LastStatus { get; internal set; }
        }

        private class ImportStateObjectInfo
        {
            public Func<DentalDB.DataAccess.Model.Laboratory, LabModel, Practice> PracticeSelectorDel;
            public Func<DentalDB.DataAccess.Model.Laboratory, LabModel, String, String, Practice> PracticeCreatorDel;
            public Boolean ImmediatePracticeResolving;
            public Boolean AutoImport;
            public Boolean PostponeInteraction = true;
        }

        private enum FileTransferTypes
        {
            FTP,
            Network,
            DentalShare
        }
        private enum WorkFlowStep
        {
            SelectCustomer = 0,
            SelectJobDetails,
            SelecteTechnician,
            SelectTreatmentParams,
            SelectToothWork,
            SaveJob,
            SelectAction,
            ResaveJobToSwitchToRegJaws,
            FillCustomInfoFields
        }
        public enum CopyRange { SINGLE, RANGE }

        /// <summary>
        /// Fire-and-forget async void: exceptions from GetWorkParamsAsync or
        /// UpdateDefaultWorkParams after the await are not caught here and surface on the
        /// synchronization context.
        /// </summary>
        private async void ImportDentalShareDownloadClient()
        {
            WorkParamsInfoDentalShare wp = WorkParamsInfo.Default as WorkParamsInfoDentalShare;
            if (wp == null)
                return;

            Boolean changed = false;
            try
            {
                // A failed change check is swallowed and treated as "not changed", so an
                // unreachable service leaves the current work parameters in place.
                changed = DBDentalShareConnector.DentalShareHelper.Instance.IsWorkParamChanged(wp.Username, WorkParamsInfo.Default.Hash);
            }
            catch { }
            if (changed)
            {
                    var newParams = DentalObjects.Utils.WorkParamsInfoHelper.FromDentalShare(await DBDentalShareConnector.DentalShareHelper.Instance.GetWorkParamsAsync(wp.Username, wp.DisplayName), wp.Username, wp.DisplayName);
                    WorkParamsInfoDentalShare WPDS = newParams as WorkParamsInfoDentalShare;
                    // Only a DentalShare work parameter set is accepted; any other result leaves
                    // the current defaults untouched.
                    if (WPDS == null)
                        return;
                    // Persisting and recording the default URI may fail silently; the in-memory
                    // defaults below are still updated, so the running session uses the new
                    // parameters even if they were not stored.
                    try
                    {
                        DentalObjects.Utils.WorkParamsInfoHelper.Persist(WPDS);
                        Config.ApplicationSettings.DefaultWorkParamsUri = WPDS.ToUriString();
                    }
                    catch { }
                    DentalObjects.Utils.WorkParamsInfoHelper.UpdateDefaultWorkParams(WPDS);
                    DentalGUIHelper.SolverenNotification.Show("DentalShare.WorkParamsUpdated", "DentalShare.WorkParamsUpdated.Title");
            }
        }

        /// <summary>
        /// The whole activation only runs when DentalShare was used before on this PC by the
        /// current user; otherwise nothing is subscribed and no download client is started.
        /// </summary>
        private async void ActivateDentalShareImporter()
        {
            if (WasDentalshareEverUsedOnThisPCUnderCurrentUser)
            {
                String fileDir = DBDentalShareConnector.Config.ApplicationSettings.DownloadDir;
                // Without a download directory there is nothing to watch, so activation stops
                // before any event handler is attached.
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

                InitAndSetupDentalshareOnce();

                // These handlers are added on every call, unlike the conversation-failure handler
                // below which is guarded by a flag; calling this method twice delivers each import
                // event twice.
                DBDentalShareConnector.DentalShareImport.Instance.DentalProjectImported += new EventHandler<DBDentalShareConnector.DentalProjectImportedEventArgs>(DentalShareDentalProjectImported);
                DBDentalShareConnector.DentalShareImport.Instance.DentalProjectImportFailed += new EventHandler<DBDentalShareConnector.DentalProjectImportFailedEventArgs>(DentalShareDentalProjectImportFailed);
                DBDentalShareConnector.DentalShareImport.Instance.DentalProjectConflictResolvingRequired += new EventHandler<DBDentalShareConnector.DentalProjectConflictResolvingRequiredEventArgs>(DentalShareDentalProjectConflictResolvingRequired);
                DBDentalShareConnector.DentalShareHelper.Instance.ProjectStatusUpdated += new DBDentalShareConnector.ProjectStatusUpdatedHandler(Instance_ProjectStatusUpdated);
                // The flag keeps the conversation-failure handler attached at most once across
                // repeated activations.
                if (!_isDentalShareConversationCreationFailedListenenerAttached)
                {
                    _isDentalShareConversationCreationFailedListenenerAttached = true;
                    DBDentalShareConnector.ConversationManager.Instance.ConversationCreationFailed += OnDentalshareConversationCreationFailed;
                }

                // Handlers are attached before the import starts so that events raised for
                // projects already in the directory are not missed.
                DBDentalShareConnector.DentalShareImport.Instance.ImportDentalProjectsFromDentalShare(fileDir);


                String downloadClientPath = Config.ApplicationSettings.DentalShareDownloadClient;
                // Same condition as the outer check; the client start below is only reached when
                // it holds.
                if (WasDentalshareEverUsedOnThisPCUnderCurrentUser)
                {
                    if (!String.IsNullOrEmpty(downloadClientPath))
                    {
                        {
                            // A relative client path is taken relative to the application's
                            // startup folder, not the current working directory.
                            if (!Path.IsPathRooted(downloadClientPath))
                                downloadClientPath = Path.Combine(System.Windows.Forms.Application.StartupPath, downloadClientPath);

                            // Running instances are found by executable name without extension, so
                            // any process with the same name counts as the client already running.
                            String procName = Path.GetFileNameWithoutExtension(downloadClientPath);
                            Process[] runningProcesses = new Process[0];
                            try
                            {
                                runningProcesses = System.Diagnostics.Process.GetProcessesByName(procName);
                            }
                            catch (Exception ex)
                            {
                                TreatmentController._logDSI.ErrorFormat("An error occurred while getting dentalshare download process {0}. {1} ", procName, ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                                return;
                            }

                            // The client is started only when no instance is running; an existing
                            // instance is left alone and gets no new credentials.
                            if (runningProcesses.Length == 0)
                            {
                                // The user is asked about storing credentials before the dongle
                                // check, so the question can appear even when the method then
                                // returns for lack of a dongle.
                                Boolean dsShouldStoreCredentials = AskForCredentialsForDentalshareDownloadClient();

                                DentalConfig.ErrorReporting.AddSessionEvent("ActivateDentalShareImporter starts process...");
                                Process proc;
                                ProcessStartInfo pi = new ProcessStartInfo();
                                pi.FileName = downloadClientPath;
                                pi.WindowStyle = ProcessWindowStyle.Hidden;
                                // "-intray" is always passed; the dongle serial and "-login" are
                                // appended after it, giving for example "-intray -dongle <serial>
                                // -login".
                                pi.Arguments = "-intray";
                                var dongle = ToothSelectionControl.GetDongle();
                                // Without a usable dongle the client is not started at all.
                                if (dongle == null || dongle == Dongle.NoDongle)
                                    return;
                                pi.Arguments += String.Format(" -dongle {0}", dongle.SerialHex);
                                if (dsShouldStoreCredentials)
                                {
                                    Boolean needToLogin = true;
                                    // Stored login data is verified against the service first; the
                                    // login dialog appears only when none is stored or
                                    // verification fails.
                                    if (DBDentalShareConnector.DentalShareHelper.Instance.IsLoginDataPresent)
                                    {
                                        needToLogin = !await DBDentalShareConnector.DentalShareHelper.Instance.VerifyCredentials();
                                    }
                                    if (needToLogin)
                                    {
                                        DBDentalShareConnector.DentalShareHelper.Instance.ShowLoginDialog(null, DentalConfig.ConfigBase.Translation["Dentalshare.DownloadClient.CredentialsRequired"], false);
                                        // If the user closes the dialog without logging in, the
                                        // client is not started, rather than being started without
                                        // credentials.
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
                                    // "-login" tells the client to read credentials from standard
                                    // input; redirecting input requires UseShellExecute to be
                                    // false.
                                    pi.Arguments += " -login";
                                    pi.UseShellExecute = false;
                                    pi.RedirectStandardInput = true;
                                }
                                try
                                {
                                    proc = Process.Start(pi);
                                    if (dsShouldStoreCredentials)
                                    {
                                        // Username and password are written as two UTF-8 lines;
                                        // disposing the writer closes the client's standard input
                                        // after the second line.
                                        using (StreamWriter input = new StreamWriter(proc.StandardInput.BaseStream, Encoding.UTF8))
                                        {
                                            input.WriteLine(DBDentalShareConnector.DentalShareHelper.Instance.Username);
                                            input.WriteLine(DBDentalShareConnector.DentalShareHelper.Instance.Password);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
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
        /// Waits the configured time before importing, presumably so the scanner can finish writing
        /// its files; zero or a negative value imports at once. Being async void, an exception from
        /// the core import is not returned to the event source.
        /// </summary>
        private async void OnIteroProjectArrived(object sender, ProjectArrivedEventArgs e)
        {
            int sleepMs = Config.ApplicationSettings.ScanImport01SleepForMsBeforeImport;
            _logSI01.DebugFormat("sleep {0} ms before importing scanimport01 project {1}", sleepMs, e.ProjectFileName);
            if (sleepMs > 0)
            {
                await Task.Delay(sleepMs);
            }
            _logSI01.DebugFormat("calling OnIteroProjectArrivedCore {0}", e.ProjectFileName);
            OnIteroProjectArrivedCore(e);
        }
    }
}
