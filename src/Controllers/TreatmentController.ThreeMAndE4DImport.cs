/*
 * Handles scanner project imports for the ScanImport01, ScanImport02 and ScanImport04 importers:
 * it sets up directory watchers, converts arriving project files into Treatment objects, saves
 * them with their patient, copies the 3D data into application storage and reports each outcome to
 * that importer's notification controller. Watcher events are moved onto the WPF dispatcher and
 * optionally delayed before the import runs, since the import works with _model and
 * _treatmentView. Each import result is described by an ImportInfo whose ImportState, Error and
 * ConflictResolveAction tell the notification controller what to show. Where a step can be
 * repeated, that action is a closure that re-runs it later, such as a full re-import, a deferred
 * save or a repeated backup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;
using DentalDB.Views.Interfaces;
using DentalDB.Import.iTero;
using DentalDB.Import.iTero.Model;
using DentalConfig;
using DentalConfig.Utils;
using DentalConfig.FileFilters;
using DAOFactory = DentalDB.DataAccess.DAOFactory;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Controllers;
using DentalDB.ToothWorkSelection.Controllers;
using DentalDB.Import.Common;
using DentalDB.ThreeM;
using DentalDB.E4D;
using log4net;

namespace DentalDB.Controllers
{
    public partial class TreatmentController
      : AbstractController
      , IToothWorkSelectionController
      , ITreatmentPresenter
      , IJobCustomInfoFieldHistoryProvider
      , IFilterCustomFunctionHandlerFactory
    {
        /// <summary>
        /// Saves an already converted ScanImport01 treatment and copies its project files into data
        /// storage. Every path through the method, success or failure, ends with exactly one
        /// AddProject call on the ScanImport01 notification controller, so the caller gets a single
        /// report. Failures stop at the first failing step and leave earlier steps in place; for
        /// example, a failed file copy happens after the treatment is already saved.
        /// </summary>
        private void ScanImport01_SaveTreatmentAndImportData(iTero2DentalProjectConverter converter, Treatment treatment, ImportInfo importInfo, bool projectImportedAutomatically)
        {
            {

                // Kept for the source ProjectPath, which is used both in the copy error message
                // and when deleting the source directory afterwards.
                var itp = converter.iTeroProject;
                ErrorReporting.AddSessionEvent("ImportIteroProjectSaveTreatmentAndImportData(" + importInfo.ImportProjectOriginalFullTriggerFileName + ")");
                var p = treatment.Patient;
                // A PatientId of 0 marks a patient not yet stored, so it is created through the
                // model before the treatment is saved and the treatment then refers to the stored
                // record. A null patient skips this step entirely.
                if (p != null && p.PatientId == 0)
                {
                    _logSI01.DebugFormat("ScanImport01: creating patient record for project {0}", treatment.ImportedOrderId);
                    string patientCreationError;
                    var createdPatient = _model.AddPatient(treatment.Practice, p.FirstName, p.LastName, out patientCreationError);
                    if (createdPatient == null)
                    {
                        if (patientCreationError == null)
                            patientCreationError = "";
                        // Whether the practice was null is appended to the message; for example, a
                        // null error with a null practice gives "treatment.Practice==null True".
                        patientCreationError += "treatment.Practice==null " + (treatment.Practice == null);
                        _logSI01.ErrorFormat("ScanImport01: creation of patient failed for project {0}. Error: {1}", treatment.ImportedOrderId, patientCreationError);
                        importInfo.ImportState = ImportState.Error;
                        importInfo.Error = Config.Translation.StringFormat("ScanImport01.PatientCreationFailed", patientCreationError);
                        IteroNotificationController.AddProject(importInfo);
                        return;
                    }
                    else
                        treatment.Patient = createdPatient;
                }

                // The saver reports failure through its return value and the out error text, which
                // become the JobCreationFailed message.
                var treatmentSaver = new FileTreatmentSaver(new DBTreatmentSaver());
                var error = "";
                
                _logSI01.DebugFormat("Saving ScanImport01 project {0} to database", treatment.ImportedOrderId);
                // Only automatic imports are forced to unread; a manual import leaves IsUnread as
                // the converter set it.
                if (projectImportedAutomatically)
                    treatment.IsUnread = true;
                var treatmentSavingSuccess = treatmentSaver.Save(treatment, out error);
                if (!treatmentSavingSuccess)
                {
                    importInfo.ImportState = ImportState.Error;
                    importInfo.Error = Config.Translation.StringFormat("ScanImport01.JobCreationFailed", error);
                    IteroNotificationController.AddProject(importInfo);
                    return;
                }
                _logSI01.InfoFormat("ScanImport01 project {0} successfully saved", treatment.ImportedOrderId);
                // TreatmentId is read after Save, so it carries the RecordId the treatment holds
                // once saving is done.
                importInfo.ProjectState = ProjectState.Normal;
                importInfo.TreatmentId = treatment.RecordId;

                // Target folder is the storage root combined with the treatment's StoragePath, and
                // the project file inside it is StorageName plus ".dentalProject".
                var data3dPath = Path.Combine(Config.ApplicationSettings.DataStoragePath, treatment.StoragePath());
                var dentalProjectFileName = Path.Combine(data3dPath, treatment.StorageName() + ".dentalProject");
                var error3d = "";

                _logSI01.DebugFormat("ScanImport01 copying 3D-data. Dental project file  {0}", dentalProjectFileName);
                var _3dFilesCopyout = new List<string>(); // files which have to be replaced in case of the iTero conversion process
                var transfered_files = new List<string>();
                error = "";
                // CopyProjectFiles fills both lists through ref; a false result is reported as an
                // Error that shows the source path, the target path and the copy error.
                var _3dDataCopied = converter.CopyProjectFiles(dentalProjectFileName, ref error, ref transfered_files, ref _3dFilesCopyout);
                if (!_3dDataCopied)
                {
                    importInfo.ImportState = ImportState.Error;
                    importInfo.Error = Config.Translation.StringFormat("ScanImport01.ProjectFilesCopyingError", itp.ProjectPath, data3dPath, error);
                    IteroNotificationController.AddProject(importInfo);
                    return;
                }

                // A copy that succeeds but lists files in _3dFilesCopyout is not treated as
                // complete; it becomes PartiallyImported further down, with those file names in
                // Error, one per line.
                var _3dFilesChanged = _3dFilesCopyout.Any();

                importInfo.ProjectPath = data3dPath;
                importInfo.TransferedFiles = transfered_files;
                
                // i hate this but i really don't see a better solution. may be seen as a hack by other although it has the srictest embedded
                // specific knowledge within the controller possible
                if (_3dFilesChanged)
                {
                    importInfo.ImportState = ImportState.PartiallyImported;
                    importInfo.Error = string.Join(Environment.NewLine, _3dFilesCopyout);
                    // Resolving re-runs the whole ScanImport01 import from the original trigger
                    // file instead of repeating only the copy.
                    importInfo.ConflictResolveAction = () =>
                    {
                        _logSI01.InfoFormat("ScanImport01 - 3D-data copy failed. enqueuing for manual resolve. Project id {0}, location {1}", treatment.ImportedOrderId, converter.iTeroProject.ProjectPath);
                        ImportIteroProject(importInfo.ImportProjectOriginalFullTriggerFileName, true, false);
                    };
                    IteroNotificationController.AddProject(importInfo);
                }
                else
                {
                    // Error and the resolve action are reset because importInfo comes from the
                    // caller, so values set earlier would otherwise carry over into a Normal
                    // entry.
                    importInfo.ImportState = ImportState.Normal;
                    importInfo.Error = null;
                    importInfo.ConflictResolveAction = null;

                    // The success entry is added before the source is removed, so a failed
                    // deletion below never changes the reported state.
                    IteroNotificationController.AddProject(importInfo);

                    // The source is removed only after automatic imports with the delete setting
                    // on. In ManualDirectoryNaming mode the whole project directory is deleted
                    // recursively; in AutomaticDirectoryNaming mode only the trigger file is
                    // deleted. Errors from either deletion are swallowed.
                    if (projectImportedAutomatically && Config.ApplicationSettings.ScanImport01DeleteSourceProjectAfterImport)
                    {
                        if (Config.ApplicationSettings.ScanImport01WatchDirImportMode == ScanImport01ImportMode.ManualDirectoryNaming)
                        {
                            var projectPathToRemove = itp.ProjectPath;
                            if (projectPathToRemove != null && Directory.Exists(projectPathToRemove))
                            {
                                try
                                {
                                    Directory.Delete(projectPathToRemove, true); // true for recursive delete to remove everything inside the project path automatically
                                }
                                catch
                                {
                                    // do not spoil peoples clipboard by logging a One Session Message
                                }
                            }
                        }
                        else if(Config.ApplicationSettings.ScanImport01WatchDirImportMode == ScanImport01ImportMode.AutomaticDirectoryNaming)
                        {
                            string triggerFileNameToRemove = importInfo.ImportProjectOriginalFullTriggerFileName;
                            if (File.Exists(triggerFileNameToRemove))
                            {
                                try
                                {
                                    File.Delete(triggerFileNameToRemove);
                                }
                                catch
                                {
                                    // do not spoil peoples clipboard by logging a One Session Message
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns early when ScanImport02 auto import is disabled. Otherwise it registers this
        /// controller on the ScanImport02 notification controller, and creates a watcher only when
        /// a watch directory is set and the mode is not ManuallyOnDemand.
        /// </summary>
        public void Activate3MImporter()
        {
            if (!Config.ApplicationSettings.ScanImport02AutoImportEnabled)
            {
                _logSI02.Info("ScanImport02 is not enabled.");
                return;
            }

            _3MNotificationController.Controller = this;
            if (Config.ApplicationSettings.ScanImport02AutoImportEnabled
            && !String.IsNullOrEmpty(Config.ApplicationSettings.ScanImport02WatchDir)
            && Config.ApplicationSettings.ScanImport02WatchDirImportMode != ScanImport02ImportMode.ManuallyOnDemand)
                Setup3MSystemWatcher(Config.ApplicationSettings.ScanImport02WatchDir, Config.ApplicationSettings.ScanImport02WatchDirImportMode);
        }

        /// <summary>
        /// Obtains a watcher from the factory for the directory and mode. If creation throws, the
        /// error is logged, shown to the user and setup stops. The handler is removed before it is
        /// added so that running setup again does not attach it twice; then Import3MProjects is run
        /// once on the calling thread.
        /// </summary>
        private void Setup3MSystemWatcher(string watchDir, ScanImport02ImportMode importMode)
        {
            A3MSystemWatcher systemWatcher = null;
            try
            {
                _logSI02.InfoFormat("creating ScanImport02 watcher for watch dir '{0}', using import mode {1}", watchDir, importMode);
                systemWatcher = _3MSystemWatcherFactory.Instance.GetSystemWatcher(watchDir, importMode);
            }
            catch (Exception ex)
            {
                _logSI02.Error("An error occurred creating ScanImport02 watcher", ex);
                SolverenMessageBox.Show(Config.Translation.StringFormat("ScanImport02.AutomaticImportSetupFailed", watchDir, ex.GetExceptionMessageIncludingInnerExceptions()));
                return;
            }

            if (systemWatcher != null)
            {
                systemWatcher._3MProjectArrived -= On3MProjectArrived;
                systemWatcher._3MProjectArrived += On3MProjectArrived;

                _logSI02.Info("Starting manual project import...");
                systemWatcher.Import3MProjects();
                _logSI02.Info("manual project import finished.");
            }
        }
        /// <summary>
        /// The event is handed to the application dispatcher with BeginInvoke, so the watcher's
        /// thread is not blocked and the import runs on the UI thread that owns _treatmentView.
        /// </summary>
        private void On3MProjectArrived(object sender, _3MProjectArrivedEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
            {
                // The import waits the configured number of milliseconds before it starts, for
                // example 2000 for two seconds; the wait is awaited, so the interface stays
                // responsive meanwhile. A value of 0 or less skips the wait.
                var sleepMs = Config.ApplicationSettings.ScanImport02SleepForMsBeforeImport;
                if (sleepMs > 0)
                    await System.Threading.Tasks.Task.Delay(sleepMs);

                // The session event is recorded after the wait. The import runs with
                // immediatePracticeResolving false, so a non-unique practice becomes a Conflict
                // entry instead of a prompt.
                ErrorReporting.AddSessionEvent("ScanImport02ProjectArrived(" + e.ProjectFileName + ")");
                Import3MProject(e.ProjectFileName, false);
            }));
        }

        /// <summary>
        /// Converts one ScanImport02 project and sorts the result. Conversion exceptions become
        /// Conflict or Error entries, a Failed status becomes an Error, and UserCancel is only
        /// logged. On Succeeded or Warning the treatment is checked against an existing one with
        /// the same ImportedOrderId before it is saved or queued for overwrite confirmation. When
        /// immediatePracticeResolving is true, the converter gets PracticeSelector, so the user may
        /// be asked to choose a practice during conversion.
        /// </summary>
        private void Import3MProject(string _3mProjectFileName, bool immediatePracticeResolving)
        {
            _logSI02.InfoFormat("Importing ScanImport02 project {0}", _3mProjectFileName);

            // in Import3MProject we can't actually call PracticeSelector, which is importDialog.SelectPractice as aprt of the project convert, as this would be 
            // too late to trigger a pratice rease select, as we're already doing the project import which may take some time in case of big projects. Therefore we
            // only call PracticeSelector, which calles importDialog.SelectPractce, if the user pressed the "resolve" button. PracticeSelector throws ImportAbortedByUserException
            // if the parctice selection is aborted by the user.
            var converter = immediatePracticeResolving
                ? new ThreeM2DentalProjectConverter(_3mProjectFileName, Config.ApplicationSettings.ThreeMMappingDB, PracticeSelector)
                : new ThreeM2DentalProjectConverter(_3mProjectFileName, Config.ApplicationSettings.ThreeMMappingDB);

            // Only Failed, UserCancel, Succeeded and Warning are handled below; any other status
            // leaves the method without a notification entry.
            ImportStatus status = ImportStatus.None;
            string warnings = "";
            Treatment treatment = null;

            // The lab with LaboratoryId 0 is used for conversion. If it is absent, the import
            // stops with only a trace line and no notification entry.
            var lab = _model.LabList.FirstOrDefault(l => l.LaboratoryId == 0);
            if (lab == null)
            {
                Trace.WriteLine("could not find default lab");
                return;
            }

            // The origin path starts as the project file's directory; the Failed branch keeps this
            // value, while the exception and success branches replace it with
            // converter.ProjectDir.
            var importInfo = new ImportInfo { OriginProjectPath = Path.GetDirectoryName(_3mProjectFileName) };
            try
            {
                converter.RemoveDirectSourceOnConvert = true;
                // The view's change handler is detached while Convert fills in the treatment, so
                // that building it is not treated as user edits; it is attached again also when
                // Convert throws.
                _treatmentView.PropertyChanged -= TreatmentView_PropertyChanged;
                try
                {
                    treatment = converter.Convert(_model, lab, ref status, ref warnings);
                    _logSI02.InfoFormat("ScanImport02 project {0} convertered, internal order id {1}", _3mProjectFileName, treatment?.ImportedOrderId);
                }
                finally
                {
                    _treatmentView.PropertyChanged += TreatmentView_PropertyChanged;
                }
            }
            catch (_3MImportException ex)
            {
                // ThreeMProject is read with ?. because the exception may occur before the project
                // was loaded, leaving ProjectId null.
                importInfo.ProjectId = converter.ThreeMProject?.ProjectId;
                importInfo.OriginProjectPath = converter.ProjectDir;
                // Three outcomes: a non-unique practice becomes a resolvable Conflict, an
                // undetected scan data format becomes an Error naming the project directory, and
                // any other _3MImportException becomes an Error with the full exception message.
                if (ex is _3MImportNonUniquePracticeException)
                {
                    importInfo.Error = Config.Translation["DentalDB.Import.NonUniqueClient"];
                    // Resolving re-imports the same file with immediatePracticeResolving true, so
                    // the converter gets PracticeSelector and the user can pick the practice.
                    importInfo.ConflictResolveAction = () =>
                    {
                        Import3MProject(converter.ProjectFileName, true);
                    };
                    _logSI02.InfoFormat("Enqueuing ScanImport02 project {0} for practice resolving", converter.ProjectFileName);
                    importInfo.ImportState = ImportState.Conflict;
                    _3MNotificationController.AddProject(importInfo);
                }
                else if (ex is _3MImportScanDataFormatDetectionError)
                {
                    _logSI02.InfoFormat("ScanImport02 project {0} scan data format could not be detected", converter.ProjectFileName);
                    importInfo.Error = Config.Translation.StringFormat("ScanImport02.ScanDataFormatCouldNotBeDetected", converter.ProjectDir);
                    importInfo.ImportState = ImportState.Error;
                    _3MNotificationController.AddProject(importInfo);
                }
                else
                {
                    _logSI02.ErrorFormat("ScanImport02 project {0} convesion crashed.", converter.ProjectFileName);
                    _logSI02.Error("Error:", ex);
                    importInfo.Error = Config.Translation.StringFormat("ScanImport02.GenericImportError", converter.ProjectFileName, ex.GetExceptionMessageIncludingInnerExceptions());
                    importInfo.ImportState = ImportState.Error;
                    _3MNotificationController.AddProject(importInfo);
                }
                // Every _3MImportException ends the import here; exceptions of other types are not
                // caught and leave this method.
                return;
            }

            // For Failed, the converter's warnings text is shown as the error.
            if (status == ImportStatus.Failed)
            {
                _logSI02.ErrorFormat("ScanImport02 project {0} could not be converted. {1}", converter.ProjectFileName, warnings);
                importInfo.Error = warnings;
                importInfo.ImportState = ImportState.Error;
                _3MNotificationController.AddProject(importInfo);
            }
            else if (status == ImportStatus.UserCancel)
            {
                // A user cancel produces no notification entry.
                _logSI02.DebugFormat("ScanImport02 projet import was aborted by user. Project {0}", converter.ProjectFileName);
            }
            else if (status == ImportStatus.Succeeded || status == ImportStatus.Warning) // the only successfull cases. Other cases will either throw an ImportException (see above), or return an ImportStatus.Failed
            {
                importInfo.ProjectId = converter.ThreeMProject.ProjectId;
                importInfo.OriginProjectPath = converter.ProjectDir;
                // An existing treatment with the same ImportedOrderId lends its RecordId to the
                // new one, so a later save targets that record; with no match RecordId is 0.
                var existingTreatment = DAOFactory.TreatmentDAO.GetTreatmentByImportedOrderId(treatment.ImportedOrderId);
                treatment.RecordId = existingTreatment != null ? existingTreatment.RecordId : 0;
                var isSameExceptDateAndNotes = existingTreatment != null && existingTreatment.IsSameExceptDateAndNotes(treatment);
                // An existing treatment that differs in more than date and notes is not
                // overwritten at once: it is queued as a Warning/Duplicate entry whose resolve
                // action saves the converted treatment together with the original warnings.
                if (existingTreatment != null && !existingTreatment.IsSameExceptDateAndNotes(treatment))
                {
                    _logSI02.DebugFormat("ScanImport02 project {0} already exists. Enqueuing for overwrite confirmation", converter.ProjectFileName);
                    importInfo.ImportState = ImportState.Warning;
                    importInfo.ConflictResolveAction = () =>
                    {
                        ScanImport02_SaveTreatmentAndImportData(treatment, converter, warnings);
                    };
                    importInfo.ProjectState = ProjectState.Duplicate;
                    _3MNotificationController.AddProject(importInfo);
                    return;
                }
                else
                {
                    // A re-import equal to the stored one except for date and notes is saved with
                    // an empty error, which hides the conversion warnings; a new treatment keeps
                    // them.
                    importInfo.Error = isSameExceptDateAndNotes ? "" : warnings;
                    ScanImport02_SaveTreatmentAndImportData(treatment, converter, importInfo.Error);
                }
            }
        }

        /// <summary>
        /// Each property looks up its notification controller from ImportManager by importer id on
        /// every access; nothing is cached in this class.
        /// </summary>
        private IImportNotificationController TriosNotificationController { get { return GetInstance("ScanImport03"); } }
        private IImportNotificationController _3MNotificationController { get { return GetInstance("ScanImport02"); } }
        private IImportNotificationController IteroNotificationController { get { return GetInstance("ScanImport01"); } }
        private IImportNotificationController E4DNotificationController { get { return GetInstance("ScanImport04"); } }
        private IImportNotificationController DentalProjectNotificationController { get { return GetInstance("ScanImportDP"); } }
        private IImportNotificationController DentalShareNotificationController { get { return GetInstance("DentalShareImport"); } }

        private IImportNotificationController GetInstance(string importerId)
        {
            return ImportManager.GetNotificationController(importerId);
        }

        /// <summary>
        /// Saves a converted ScanImport02 treatment, copies its 3D data and then hands over to the
        /// backup step. It builds its own ImportInfo from the converter, because it is also called
        /// later from a duplicate resolve action, when the entry from Import3MProject is no longer
        /// at hand. Each early failure adds one Error entry and returns.
        /// </summary>
        private void ScanImport02_SaveTreatmentAndImportData(Treatment treatment, ThreeM2DentalProjectConverter converter, string parseWarnings)
        {
            var importInfo = new ImportInfo();
            importInfo.ProjectId = converter.ThreeMProject.ProjectId;
            importInfo.OriginProjectPath = converter.ProjectDir;
            importInfo.Error = parseWarnings;

            var patient = treatment.Patient;
            // A PatientId of 0 means the patient is not stored yet; it is created first so the
            // saved treatment refers to a real record, and a failure is reported with the same
            // practice-null suffix as the ScanImport01 path.
            if (patient != null && patient.PatientId == 0)
            {
                _logSI02.DebugFormat("ScanImport02: creating patient record for project {0}", treatment.ImportedOrderId);
                string patientCreationError;
                var createdPatient = _model.AddPatient(treatment.Practice, patient.FirstName, patient.LastName, out patientCreationError);
                if (createdPatient == null)
                {
                    if (patientCreationError == null)
                        patientCreationError = "";
                    patientCreationError += "treatment.Practice==null " + (treatment.Practice == null);
                    _logSI02.ErrorFormat("ScanImport02: creation of patient failed for project {0}. Error: {1}", treatment.ImportedOrderId, patientCreationError);
                    importInfo.ImportState = ImportState.Error;
                    importInfo.Error = Config.Translation.StringFormat("ScanImport02.PatientCreationFailed", patientCreationError);
                    _3MNotificationController.AddProject(importInfo);
                    return;
                }
                else
                    treatment.Patient = createdPatient;
            }

            var treatmentSaver = new FileTreatmentSaver(new DBTreatmentSaver());
            var error = "";
            // ShowCompletenessWarning is set before saving, so it is stored with the treatment.
            treatment.ShowCompletenessWarning = true;
            _logSI02.DebugFormat("Saving ScanImport02 project {0} to database", treatment.ImportedOrderId);
            treatment.IsUnread = true; // immediately mark imported treatments unread, even if they may be already synced before user sees failed treatments with red button.
            // For the moment, we accept that side effect in favor of a consistent behaiviour of unreadn treatments regardless if sync is done or not
            var treatmentSavingSuccess = treatmentSaver.Save(treatment, out error);
            if (!treatmentSavingSuccess)
            {
                importInfo.ImportState = ImportState.Error;
                importInfo.Error = Config.Translation.StringFormat("ScanImport02.JobCreationFailed", error);
                _3MNotificationController.AddProject(importInfo);
                return;
            }
            _logSI02.InfoFormat("ScanImport02 project {0} successfully saved", treatment.ImportedOrderId);
            importInfo.ProjectState = ProjectState.Normal;
            importInfo.TreatmentId = treatment.RecordId;

            var data3dPath = Path.Combine(Config.ApplicationSettings.DataStoragePath, treatment.StoragePath());
            var dentalProjectFileName = Path.Combine(data3dPath, treatment.StorageName() + ".dentalProject");
            var error3d = "";

            _logSI02.DebugFormat("ScanImport02 copying 3D-data. Dental project file  {0}", dentalProjectFileName);
            var _3dFilesCopyout = new List<string>();
            // Copy failure is judged from a non-empty error3d; here _3dFilesCopyout holds the
            // transferred files and becomes TransferedFiles.
            converter.CopyThreeMProjectFilesToDentalProject(dentalProjectFileName, ref error3d, ref _3dFilesCopyout);
            var _3dDataCopyFailed = !String.IsNullOrEmpty(error3d);
            importInfo.TransferedFiles = _3dFilesCopyout;
            importInfo.ProjectPath = data3dPath;
            // i hate this but i really don't see a better solution. may be seen as a hack by other although it has the strictest embedded
            // specific knowledge within the controller possible
            if (_3dDataCopyFailed)
            {
                importInfo.ImportState = ImportState.PartiallyImported;
                importInfo.Error = error3d;
                // Resolving a failed copy re-runs the whole import with immediate practice
                // resolving rather than repeating only the copy.
                importInfo.ConflictResolveAction = () =>
                {
                    _logSI02.InfoFormat("ScanImport02 - 3D-data copy failed. enqueuing for manual resolve. Project id {0}, location {1}", treatment.ImportedOrderId, converter.ProjectDir);
                    Import3MProject(converter.ProjectFileName, true);
                };
                _3MNotificationController.AddProject(importInfo);
            }
            else
                ScanImport02_BackProjectOrEnqueueOnFail(converter, importInfo);
        }

        /// <summary>
        /// Moves the source project directory into the backup folder and reports the final state.
        /// With no backup directory configured, the step counts as successful and the source stays
        /// where it is. The target is the backup root combined with the project's ScannerId; for
        /// example, root "Backup" and ScannerId "S1" give "Backup\S1". CopyAllowed lets the
        /// Alphaleonis move fall back to copying, and ReplaceExisting lets it replace an existing
        /// target. A failed move leaves a PartiallyImported entry whose resolve action repeats only
        /// this backup, since the database record and 3D data are already in place.
        /// </summary>
        private void ScanImport02_BackProjectOrEnqueueOnFail(ThreeM2DentalProjectConverter converter, ImportInfo _3mImportInfo)
        {
            string backupError = null;
            var backupSuccessful = false;
            if (!String.IsNullOrEmpty(Config.ApplicationSettings.ScanImport02BackupDirForImportedProjects))
            {
                var backupDirTreatments = Path.Combine(Config.ApplicationSettings.ScanImport02BackupDirForImportedProjects, converter.ThreeMProject.ScannerId);
                var sourceDirTreatments = converter.ProjectDir;
                try
                {
                    Alphaleonis.Win32.Filesystem.Directory.Move(sourceDirTreatments, backupDirTreatments, Alphaleonis.Win32.Filesystem.MoveOptions.ReplaceExisting | Alphaleonis.Win32.Filesystem.MoveOptions.CopyAllowed);
                    backupSuccessful = true;
                }
                catch (Exception bex)
                {
                    backupError = Config.Translation.StringFormat("ScanImport02.OriginalDataBackupFailed", sourceDirTreatments, backupDirTreatments, bex.GetExceptionMessageIncludingInnerExceptions());
                }
            }
            else
                backupSuccessful = true;

            // Each call, including a retry from the resolve action, adds the same ImportInfo to
            // the ScanImport02 notification controller once.
            if (backupSuccessful)
            {
                _3mImportInfo.ImportState = ImportState.Normal;
                _3mImportInfo.ConflictResolveAction = null;
            }
            else
            {
                _3mImportInfo.ImportState = ImportState.PartiallyImported;
                _3mImportInfo.Error = backupError;
                _3mImportInfo.ConflictResolveAction = () =>
                {
                    ScanImport02_BackProjectOrEnqueueOnFail(converter, _3mImportInfo);
                };
            }
            _3MNotificationController.AddProject(_3mImportInfo);
        }

        /// <summary>
        /// Returns early when ScanImport04 is disabled. Otherwise it registers this controller with
        /// the ScanImport04 notification controller, and with a watch directory set it makes sure
        /// the ScanImport04 dummy practice exists before the watcher starts, because every
        /// ScanImport04 conversion is given _model.ScanImport04Practice. If creating that practice
        /// fails, a message is shown but the watcher is still set up.
        /// </summary>
        public void ActivateE4DImporter()
        {
            if (!Config.ApplicationSettings.ScanImport04AutoImportEnabled)
            {
                _logSI04.Info("ScanImport04 is not enabled.");
                return;
            }

            E4DNotificationController.Controller = this;
            if (Config.ApplicationSettings.ScanImport04AutoImportEnabled
            && !String.IsNullOrEmpty(Config.ApplicationSettings.ScanImport04WatchDir))
            {
                if (!_model.ScanImport04DummyPracticeExists())
                {
                    string err = "";
                    if (!_model.CreateScanImport04DummyPractice(out err))
                    {
                        // i've had to do this here, as i don't have a chance call this anywhere else
                        // since any organization (layering) izsuse would prevent me to change basic stuff 
                        // during startup. Sad, but true, sometimes you have to do what you have to do!
                        SolverenMessageBox.Show("No multi die practice could be added. Error: " + Environment.NewLine + err);
                    }
                }

                SetupE4DSystemWatcher(Config.ApplicationSettings.ScanImport04WatchDir);
            }
        }

        /// <summary>
        /// Unlike the ScanImport02 setup, the watcher is built directly rather than through a
        /// factory. A constructor failure is shown to the user and stops setup; otherwise the
        /// handler is detached and attached again to avoid a double subscription, and
        /// ImportE4DProjects runs once on the calling thread.
        /// </summary>
        private void SetupE4DSystemWatcher(string watchDir)
        {
            AE4DSystemWatcher systemWatcher = null;
            try
            {
                _logSI04.InfoFormat("creating ScanImport04 watcher for watch dir '{0}'.", watchDir);
                systemWatcher = new E4DSystemWatcher(watchDir);
            }
            catch (Exception ex)
            {
                _logSI04.Error("An error occurred creating ScanImport04 watcher", ex);
                SolverenMessageBox.Show(Config.Translation.StringFormat("ScanImport04.AutomaticImportSetupFailed", watchDir, ex.GetExceptionMessageIncludingInnerExceptions()));
                return;
            }

            if (systemWatcher != null)
            {
                systemWatcher.E4DProjectArrived -= OnE4DProjectArrived;
                systemWatcher.E4DProjectArrived += OnE4DProjectArrived;

                _logSI04.Info("Starting manual project import...");
                systemWatcher.ImportE4DProjects();
                _logSI04.Info("manual project import finished.");
            }
        }

        /// <summary>
        /// Same dispatcher hand-off as the ScanImport02 handler; the wait length is read from the
        /// ScanImport02SleepForMsBeforeImport setting, so both importers use one delay value.
        /// </summary>
        private void OnE4DProjectArrived(object sender, E4DProjectArrivedEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
            {
                var sleepMs = Config.ApplicationSettings.ScanImport02SleepForMsBeforeImport;
                if (sleepMs > 0)
                    await System.Threading.Tasks.Task.Delay(sleepMs);

                ErrorReporting.AddSessionEvent("ScanImport04ProjectArrived(" + e.ProjectFileName + ")");
                ImportE4DProject(e.ProjectFileName, false);
            }));
        }

        /// <summary>
        /// Converts one ScanImport04 project and saves it or queues it. Every exception from
        /// Convert becomes a generic Error entry, and Failed, UserCancel and the successful
        /// statuses are handled as for ScanImport02.
        /// </summary>
        private void ImportE4DProject(string e4dProjectFileName, bool immediatePracticeResolving)
        {
            _logSI04.InfoFormat("Importing ScanImport04 project {0}", e4dProjectFileName);

            // The practice selector ignores its three arguments and always returns
            // _model.ScanImport04Practice, so these projects are never asked about their practice.
            var converter = new E4D2DentalProjectConverter(e4dProjectFileName, Config.ApplicationSettings.E4DMappingDB
            , (l, lm, s) =>
            {
                return _model.ScanImport04Practice;
            });

            ImportStatus status = ImportStatus.None;
            string warnings = "";
            Treatment treatment = null;

            var lab = _model.LabList.FirstOrDefault(l => l.LaboratoryId == 0);
            if (lab == null)
            {
                Trace.WriteLine("could not find default lab");
                return;
            }

            // The entry starts empty; ProjectId and OriginProjectPath are filled in by each branch
            // below.
            var importInfo = new ImportInfo();
            try
            {
                // As for ScanImport02, the view's change handler is detached during conversion and
                // attached again in finally, even if Convert throws.
                _treatmentView.PropertyChanged -= TreatmentView_PropertyChanged;
                try
                {
                    treatment = converter.Convert(_model, lab, ref status, ref warnings);
                    _logSI04.InfoFormat("ScanImport04 project {0} convertered, internal order id {1}", e4dProjectFileName, treatment?.ImportedOrderId);
                }
                finally
                {
                    _treatmentView.PropertyChanged += TreatmentView_PropertyChanged;
                }
            }
            catch (Exception ex)
            {
                importInfo.ProjectId = converter.E4DProject?.ProjectId;
                importInfo.OriginProjectPath = converter.ProjectDir;
                importInfo.ImportState = ImportState.Error;
                _logSI04.ErrorFormat("ScanImport04 project {0} convesion crashed.", converter.ProjectFileName);
                _logSI04.Error("Error:", ex);
                importInfo.Error = Config.Translation.StringFormat("ScanImport04.GenericImportError", converter.ProjectFileName, ex.GetExceptionMessageIncludingInnerExceptions());
                E4DNotificationController.AddProject(importInfo);
                return;
            }

            if (status == ImportStatus.Failed)
            {
                _logSI04.ErrorFormat("ScanImport04 project {0} could not be converted. {1}", converter.ProjectFileName, warnings);
                importInfo.ProjectId = converter.E4DProject.ProjectId;
                importInfo.OriginProjectPath = converter.ProjectDir;
                importInfo.Error = warnings;
                importInfo.ImportState = ImportState.Error;
                E4DNotificationController.AddProject(importInfo);
            }
            else if (status == ImportStatus.UserCancel)
            {
                _logSI04.DebugFormat("ScanImport04 projet import was aborted by user. Project {0}", converter.ProjectFileName);
            }
            else if (status == ImportStatus.Succeeded || status == ImportStatus.Warning) // the only successfull cases. Other cases will either throw an ImportException (see above), or return an ImportStatus.Failed
            {
                importInfo.ProjectId = converter.E4DProject.ProjectId;
                importInfo.OriginProjectPath = converter.ProjectDir;
                var existingTreatment = DAOFactory.TreatmentDAO.GetTreatmentByImportedOrderId(treatment.ImportedOrderId);
                treatment.RecordId = existingTreatment != null ? existingTreatment.RecordId : 0;
                var isSameExceptDateAndNotes = existingTreatment != null && existingTreatment.IsSameExceptDateAndNotes(treatment);
                // A stored treatment that differs in more than date and notes is queued as a
                // Warning/Duplicate entry; its resolve action saves the converted treatment later
                // with the original warnings.
                if (existingTreatment != null && !existingTreatment.IsSameExceptDateAndNotes(treatment))
                {
                    _logSI04.DebugFormat("ScanImport04 project {0} already exists. Enqueuing for overwrite confirmation", converter.ProjectFileName);
                    importInfo.ImportState = ImportState.Warning;
                    importInfo.ConflictResolveAction = () =>
                    {
                        ScanImport04_SaveTreatmentAndImportData(treatment, converter, warnings);
                    };
                    importInfo.ProjectState = ProjectState.Duplicate;
                    E4DNotificationController.AddProject(importInfo);
                    return;
                }
                else
                {
                    //for E4D the isSameExceptDateAndNotes can be true but the Notes be different in relation to radiograph addition
                    //in this case we should add the Radiograph Data to the existing project and not ignore the project
                    if (isSameExceptDateAndNotes && existingTreatment.Notes == treatment.Notes)
                    {
                        _logSI04.InfoFormat("Treatment with imported order id {0} already exists in database and has not be changed. Treatment path {1}",
                            treatment.ImportedOrderId,
                            converter.ProjectFileName);
                        return;
                    }

                    importInfo.Error = isSameExceptDateAndNotes ? "" : warnings;
                    ScanImport04_SaveTreatmentAndImportData(treatment, converter, importInfo.Error);
                }
            }
        }
    }
}
