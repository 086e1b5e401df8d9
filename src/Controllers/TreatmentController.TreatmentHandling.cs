using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using DentalConfig;
using DentalDB.Views.Printing;
using log4net;
using DentalConfig.Utils;
using DentalDB.Views;
using DentalDB.DataAccess.Model;
using DentalDB.DentalObjects;
using System.Windows;
using DentalDB.Views.Interfaces;
using System.Threading;
using DentalDB.Import.Common;
using DentalDB.Properties;
using DentalDB.E4D;
using System.IO;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DentalObjects.Controllers;
using DentalDB.DataAccess;
using DentalGUIHelper;
using DentalDB.DataAccess.Model.Treatment.Parameters;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.ToothWorkSelection.Controllers;
using DentalDB.ToothWorkSelection.Views;
using DentalDB.Utils.Duplicate;
using DentalDB.DentalObjects.Utils.Caching;
using DentalConfig.FileFilters;
using Microsoft.Win32;
using System.Xml.Serialization;
using PdfSharp.Xps;
using DentalDB.Utils;
using DentalDB.ImportDP;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Linq;
using NHibernate;

namespace DentalDB.Controllers
{
    /// <summary>
    /// This Controller handles the interaction between the GUI and the model. 
    /// It provides the user with the possibility to create a new Treatment and save it in the database. 
    /// Also an existing Treatment in the database can be loaded and updated with a selected Tooth-DB 
    /// which is used to select the working step (production process) of teeth. Additionally there is an 
    /// input field for further treatment information, e.g. tray number and a treatment comment. 
    /// </summary>
    public partial class TreatmentController : AbstractController, IToothWorkSelectionController, ITreatmentPresenter, IJobCustomInfoFieldHistoryProvider, IFilterCustomFunctionHandlerFactory
    {
        #region e4d

        private void ScanImport04_SaveTreatmentAndImportData(Treatment treatment, E4D2DentalProjectConverter converter, string parseWarnings)
        {
            ImportInfo ei = new ImportInfo();
            ei.ProjectId = converter.E4DProject.ProjectId;
            ei.OriginProjectPath = converter.ProjectDir;
            ei.Error = parseWarnings;

            //Create patient which has been created while E4d->D conversion
            Patient p = treatment.Patient;
            // A PatientId of 0 means the conversion built the patient in memory only. It has to be
            // stored before the treatment is saved, otherwise the treatment would point at a
            // patient that is not in the database.
            if (p != null && p.PatientId == 0)
            {
                _logSI04.DebugFormat("ScanImport04: creating patient record for project {0}", treatment.ImportedOrderId);
                String createPatientError = "";
                p = _model.AddPatient(treatment.Practice, p.FirstName, p.LastName, out createPatientError);
                if (p == null)
                {
                    // The out error may come back null. It is normalised before appending, and the
                    // missing-practice flag is added because a null practice is one likely reason
                    // for the failure.
                    createPatientError = createPatientError ?? "";
                    createPatientError += "treatment.Practice==null " + (treatment.Practice == null);
                    _logSI04.ErrorFormat("ScanImport04: creation of patient failed for project {0}. Error: {1}", treatment.ImportedOrderId, createPatientError);
                    ei.Error = Config.Translation.StringFormat("ScanImport04.PatientCreationFailed", createPatientError);
                    ei.ImportState = ImportState.Error;
                    E4DNotificationController.AddProject(ei);
                    return;
                }
                else
                {
                    treatment.Patient = p;
                }
            }

            // The file saver wraps the database saver. After a successful save, RecordId,
            // StoragePath and StorageName are used below, so the target directory is known only
            // after this call.
            TreatmentSaver ts = new FileTreatmentSaver(new DBTreatmentSaver());

            String error = "";
            // Set before saving so that the save reports an incomplete job instead of rejecting it
            // silently.
            treatment.ShowCompletenessWarning = true;
            _logSI04.DebugFormat("Saving ScanImport04 project {0} to database", treatment.ImportedOrderId);
            bool treatmentSaveSucceeded = ts.Save(treatment, out error);

            if (!treatmentSaveSucceeded)
            {
                ei.Error = Config.Translation.StringFormat("ScanImport04.JobCreationFailed", error);
                ei.ImportState = ImportState.Error;
                E4DNotificationController.AddProject(ei);
            }
            else
            {
                _logSI04.InfoFormat("ScanImport04 project {0} successfully saved", treatment.ImportedOrderId);
                ei.ProjectState = ProjectState.Normal;
                ei.TreatmentId = treatment.RecordId;

                // Example: a storage path "lab\\2024" and a storage name "job_17" give the project
                // file DataStoragePath\\lab\\2024\\job_17.dentalProject.
                var projectDirectory = Path.Combine(Config.ApplicationSettings.DataStoragePath, treatment.StoragePath());
                var dentalProjectFile = Path.Combine(projectDirectory, treatment.StorageName() + ".dentalProject");

                String transferWarning = "";
                
                List<string> filesToImport = new List<string>();
                _logSI04.DebugFormat("ScanImport04 copying 3D-data. Dental project file  {0}", dentalProjectFile);
                converter.CopyE4DProjectFilesToDentalProject(dentalProjectFile, ref transferWarning, ref filesToImport);
                // Any warning text counts as a failed copy, even if some files were copied.
                // filesToImport still holds whatever the converter reported, so it goes into the
                // notification either way.
                bool copyFailed = !String.IsNullOrEmpty(transferWarning);
                
                ei.TransferedFiles = filesToImport;
                ei.ProjectPath = projectDirectory;

                //Keep original data, e4d-project + camera data
                if (copyFailed)
                {
                    ei.ImportState = ImportState.PartiallyImported;
                    ei.Error = transferWarning;
                    ei.ConflictResolveAction = () =>
                        {
                            _logSI04.InfoFormat("ScanImport04 - 3D-data copy failed. enqueuing for manual resolve. Project id {0}, location {1}",treatment.ImportedOrderId,converter.ProjectDir);
                            ImportE4DProject(converter.ProjectFileName, true);
                        };
                    // A pending entry stays open until the user starts the resolve action. Success
                    // entries have their action cleared so nothing can be run again.
                    E4DNotificationController.AddProject(ei);
                } 
                else if (!String.IsNullOrEmpty(Config.ApplicationSettings.ScanImport04BackupDirForImportedProjects))
                {
                    var destinationFolder = Path.Combine(Config.ApplicationSettings.ScanImport04BackupDirForImportedProjects,converter.E4DProject.ProjectId);
                    ScanImport04_BackProjectOrEnqueueOnFail(converter.ProjectDir, destinationFolder, ei);
                }
                else
                {
                    // no backup folder configured. Don't save the file at all, no restore possible
                    ei.ImportState = ImportState.Normal;
                    ei.ConflictResolveAction = null;
                    E4DNotificationController.AddProject(ei);
                }

            }
        }

        private void ScanImport04_BackProjectOrEnqueueOnFail(String sourceFolder, String destFolder, ImportInfo e4dImportInfo)
        {
            string backErr = null;
            bool backupComplete = false;
            try
            {
                // ReplaceExisting overwrites an older backup of the same project id, and
                // CopyAllowed lets the move cross volumes as a copy followed by a delete. After a
                // successful move the source project folder no longer exists.
                Alphaleonis.Win32.Filesystem.Directory.Move(sourceFolder, destFolder, Alphaleonis.Win32.Filesystem.MoveOptions.ReplaceExisting | Alphaleonis.Win32.Filesystem.MoveOptions.CopyAllowed);
                backupComplete = true;
            }
            catch (Exception moveError)
            {
                backErr = Config.Translation.StringFormat("ScanImport04.OriginalDataBackupFailed",sourceFolder,destFolder,moveError.GetExceptionMessageIncludingInnerExceptions());
            }
            // The ImportInfo is passed to the notification controller on both paths: as Success
            // without a resolve action, or as Pending with the error text and a retry.
            if (backupComplete)
            {
                e4dImportInfo.ImportState = ImportState.Normal;
                e4dImportInfo.ConflictResolveAction = null;
            }
            else
            {
                e4dImportInfo.ImportState = ImportState.PartiallyImported;
                e4dImportInfo.Error = backErr;
                e4dImportInfo.ConflictResolveAction = () => ScanImport04_BackProjectOrEnqueueOnFail(sourceFolder,destFolder,e4dImportInfo);
            }
            E4DNotificationController.AddProject(e4dImportInfo);
        }
        #endregion e4d
        
        #region dental project
        #region dental project watcher
        private AProjectFileWatcher<ProjectArrivedEventArgs> _dentalProjectWatcher;

        /// <summary>
        /// creates or replaces (on settings changed) the DP import watcher.
        /// </summary>
        public void ActivateDentalProjectAutoImport()
        {
            if (!Config.ApplicationSettings.DentalProjectAutoImportEnabled)
            {
                _logDPAI.Info("DentalProjectAutoImport is not enabled.");
                return;
            }

                
            // The notification controller is given this controller before any watcher can fire, so
            // arriving projects can be handed back to it.
            DentalProjectNotificationController.Controller = this;
            if (Config.ApplicationSettings.DentalProjectAutoImportEnabled && !string.IsNullOrEmpty(Config.ApplicationSettings.DentalProjectAutoImportWatchDir))
            {
                SetupDentalProjectSystemWatcher(Config.ApplicationSettings.DentalProjectAutoImportWatchDir);
            }
        }

        /// <summary>
        /// Creating the watcher can throw, for example when the directory is missing. The user is
        /// told once and no watcher is installed.
        /// </summary>
        private void SetupDentalProjectSystemWatcher(string watchDir)
        {
            // A watcher set up before (the settings changed) is stopped, so it does not import
            // beside the new one.
            if (_dentalProjectWatcher != null)
            {
                _dentalProjectWatcher.ProjectArrived -= OnDentalProjectArrived;
                _dentalProjectWatcher.Dispose();
                _dentalProjectWatcher = null;
            }
            AProjectFileWatcher<ProjectArrivedEventArgs> watcher = null;
            try
            {
                _logDPAI.InfoFormat("creating DentalProject watcher for watching directory '{0}'", watchDir);
                watcher = new DentalProjectFileWatcher(watchDir);
            }
            catch (Exception e)
            {
                _logDPAI.Error("An error occurred creating DentalProject watcher", e);
                SolverenMessageBox.Show(Config.Translation.StringFormat("ScanImportDP.AutomaticImportSetupFailed", watchDir, e.GetExceptionMessageIncludingInnerExceptions()));
                return;
            }

            if (watcher != null)
            {
                // Removing the handler before adding it keeps it from being attached twice to the
                // same watcher.
                watcher.ProjectArrived -= OnDentalProjectArrived;
                watcher.ProjectArrived += OnDentalProjectArrived;
                _dentalProjectWatcher = watcher;
                _logDPAI.Info("Starting manual project import...");
                // Start is logged as a manual import of projects that are already in the folder,
                // and it finishes before the log line below.
                watcher.Start();

                _logDPAI.Info("manual project import finished.");
            }
        }

        private void OnDentalProjectArrived(object sender, ProjectArrivedEventArgs e)
        {
            //implicit sync. to ui context
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,(Action) (async () =>
                                                                                {
                // The wait is awaited, so the interface stays responsive meanwhile.
                var sleep = Config.ApplicationSettings.DentalProjectAutoImportSleepForMsBeforeImport;
                if (sleep > 0)
                {
                    await System.Threading.Tasks.Task.Delay(sleep);
                }
                ErrorReporting.AddSessionEvent("DentalProjectArrived(" + e.ProjectFileName+")");
                ImportDentalProjectInBackground(e.ProjectFileName);
            }));
        }

        /// <summary>
        /// imports the specified dental project
        /// </summary>
        /// <param name="projectFileName"></param>
        private void ImportDentalProjectInBackground(string projectFileName)
        {
            ImportTreatmentSettings importSettings = ImportTreatmentSettings.CreateAutomaticImport(projectFileName,_model,PropagateMessageToUserDentalProjectAutoImport);
            //import & fire events
            ImportTreatmentFromPath(importSettings);
        }

        private void PropagateMessageToUserDentalProjectAutoImport(ImportInfo ii)
        {
            DentalProjectNotificationController.AddProject(ii);
        }
        #endregion dental project watcher
        #endregion dental project

        #region views events
        private void TreatmentView_DieDescriptionChanged(string newText, MultiDiePlugin.Common.IDieUnit dieCntrl)
        {
            //identify tooth
            string toothId = "" + dieCntrl.DieId;
            if (_workingCopy.ContainsToothWork(toothId))
            {
                //get/create work model
                ToothWork tw = _workingCopy.GetToothWork(toothId);
                // Only dies whose tooth work has the configured textual parameter take the text.
                // All others ignore the change.
                var txtParam = tw.GetTextualParameter(Config.ApplicationSettings.DieTextualParameterName);
                if (txtParam != null)
                {
                    //transfer text to work model
                    txtParam.ValueString = newText;
                    //this triggers reevaluation/gui update of the launch button
                    CanClickLaunchButton = !TreatmentHasUnsavedChanges();
                }
            }
        }
        #endregion

        #region treatment handling

        /// <summary>
        /// initializes the GUI with a new treatment instance
        /// </summary>
        private void InitView()
        {
            Treatment newTreatment = new Treatment();
            // Blocks material icons from being loaded from disk for this new treatment.
            newTreatment.ProhibitUsageOfMaterialIconsFromDisk = true;

            // A default copy is used so that edits to this treatment do not change the shared
            // defaults. The treatment, the view and the model all receive the same instance.
            WorkParamsInfo wps = WorkParamsInfo.GetDefaultCopy();

            newTreatment.WorkParamsInfo = wps;
            _treatmentView.WorkParamsInfo = wps;

            _model.UpdateWorkParams(wps);

            ClearModificationsLists();
            
            InitView(newTreatment);
        }

        #region helper methods

        /// <summary>
        /// initializes the treatment view with the data of the passed treatment instance
        /// </summary>
        /// <param name="treatment"></param>
        private void InitView(Treatment treatment)
        {
            //Unlock old treatment if applicable
            if (CurrentTreatment != null && CurrentTreatment.RecordId != 0)
            {
                ISession session = HibernateUtil.Instance.GetSession();
                ITransaction trans = session.BeginTransaction();
                var query = session.CreateSQLQuery("Update Treatment set lockedby=:lockedBy where treatment_id=:id");
                query.SetString("lockedBy", "");
                query.SetInt64("id", CurrentTreatment.RecordId);
                query.ExecuteUpdate();
                trans.Commit();
            }


            // On the first start, practice, technician and patient are taken from the newest
            // stored treatment. Later calls reuse what the view shows.
            if (_isFirstStart && Config.ApplicationSettings.SavePosition)
            {
                try
                {
                    Treatment tr = _model.GetNewestTreatment();
                    if (tr != null)
                    {
                        // A practice id of Int32.MaxValue marks the multi-die practice, so the
                        // mode is switched to match. The setter is used rather than the model.
                        if (tr.Practice != null && tr.Practice.PracticeId == Int32.MaxValue) // done for CNCTSK-4493
                        {
                            CurrentProductionMode = ProductionModes.MultiDie; // do not use model but controller property, to avoid loss of reflection of changes
                        }
                        treatment.Practice = tr.Practice;
                        // A technician is carried over only when technician selection is both
                        // required and enabled. Otherwise it is cleared.
                        if (Config.ApplicationSettings.TechnicianSelectionRequired && Config.ApplicationSettings.TechnicianSelectionEnabled)
                        {
                            treatment.Technician = tr.Technician;
                        }
                        else
                        {
                            treatment.Technician = null;
                        }
                        treatment.Patient = tr.Patient;
                    }
                }
                catch (Exception e)
                {
                    ErrorReporting.HandleException(e);
                }

                // Cleared even after an exception, so the restore from the newest treatment is
                // tried only once.
                _isFirstStart = false;
            }
            else if (!_isFirstStart && Config.ApplicationSettings.SavePosition && _treatmentView != null)
            {
                // A laboratory id of 0 marks a placeholder practice entry for a technician who has
                // no practice yet. That entry cannot be looked up from stored treatments, so it is
                // taken from the view.
                if (_treatmentView.Practice != null && _treatmentView.Practice.Laboratory.LaboratoryId == 0) // this detects PracticeHistoryEntry instance, which is a DUMMY instance designating a technician, who does not have yet any practice (CNCTSK-4427)
                {
                    treatment.Practice = _treatmentView.Practice;
                    treatment.Patient = _treatmentView.Patient;
                    if (Config.ApplicationSettings.TechnicianSelectionRequired && Config.ApplicationSettings.TechnicianSelectionEnabled)
                    {
                        treatment.Technician = _treatmentView.Technician;
                    }
                    else
                    {
                        treatment.Technician = null;
                    }
                }
                else
                {
                    Treatment tr = _model.GetNewestTreatment();
                    if (tr != null)
                    {
                        treatment.Practice = tr.Practice;
                        if (Config.ApplicationSettings.TechnicianSelectionRequired && Config.ApplicationSettings.TechnicianSelectionEnabled)
                        {
                            treatment.Technician = tr.Technician;
                        }
                        else
                        {
                            treatment.Technician = null;
                        }
                        treatment.Patient = tr.Patient;
                    }
                }
            }

            // These mode overrides run after the restore and replace any restored practice.
            // Clinician mode wins over multi-die because it runs last.
            if (CurrentProductionMode == ProductionModes.MultiDie)
            {
                treatment.Practice = _model.MultiDiePractice;
            }

            if (Config.ApplicationSettings.IsClincianMode)
            {
                treatment.Practice = _model.ChairSidePractice;
            }

            CompleteImportedTreatmentData(treatment);

            // CanClickLaunchButton is set false after the treatment is assigned, so a fresh job
            // cannot launch or duplicate until it is saved.
            CurrentTreatment = treatment;
            CanClickLaunchButton = false;

            _materialParamCache = new TreatmentMaterialParameterCache();
        }
        #endregion helper methods

        /// <summary>
        /// application closes after possibly saving treatment information
        /// </summary>
        private void ExecuteCloseApplication(object sender, ExecutedRoutedEventArgs e)
        {
            if (!VerifyCanCloseCurrentProjectAsNoDentalshareTasksAreRunning())
            {
                return;
            }
                        
            if (TreatmentHasUnsavedChanges())
            {
                // Returned indices: 0 saves, 1 discards, 2 cancels. A successful save releases
                // the lock itself; discard releases it here.
                var optionMessages = AskForSave(new List<string>(){"TreatmentDataChanged.SaveChanges", "TreatmentDataChanged.DiscardChanges", "TreatmentDataChanged.Cancel"});
                switch (optionMessages)
                {
                    case 0:
                        {
                            // A failed save aborts the shutdown so the changes are not lost.
                            if (!TrySave())
                            {
                                //save failed
                                return;
                            }
                            
                        }
                        break;
                    case 1:
                        ReleaseLock();
                        break;
                    case 2:
                        return;
                }
            }
            else
            {
                ReleaseLock();
            }
            Application.Current.Shutdown(0);
        }

        public ProductionModes CurrentProductionMode
        {
            get
            {
                return _currProductionMode;
            }
            set {
                _currProductionMode= value;
            }
        }

        public WorkParamsInfo CurrentWorkParamsInfo
        {
            get
            {
                return _workingCopy.WorkParamsInfo ?? WorkParamsInfo.Default;
            }
        }

        private void ExecuteSwitchProductionMode(object sender, ExecutedRoutedEventArgs e)
        {
            // Cycles through the enum values by integer value. This assumes the values run from 0
            // without gaps; after the last one it wraps to 0.
            var nextValue = (ProductionModes)(((int)CurrentProductionMode + 1) % Enum.GetValues(typeof(ProductionModes)).Length);
            SetProductionMode(nextValue);
        }

        /// <summary>
        /// Allows to switch between the two productioning modes without leaving the application.
        /// If the user had to work inbetween of his working process to change the PL   
        /// </summary>
        /// <param name="mode">the new productionmode</param>
        private void SetProductionMode(ProductionModes mode)
        {
            if (!VerifyCanCloseCurrentProjectAsNoDentalshareTasksAreRunning())
            {
                return;
            }

            if (TreatmentHasUnsavedChanges())
            {
                int ret = AskForSave(new List<string>(){"TreatmentDataChanged.SaveChanges", "TreatmentDataChanged.DiscardChanges", "TreatmentDataChanged.Cancel"});
                switch (ret)
                {
                    case 0 :
                        // save changes
                        if (CanSaveTreatment())
                        {
                            // A save that fails after validation keeps the old mode and the
                            // treatment.
                            if (!SaveTreatment( true))
                            {
                                return;
                            }
                            CanClickLaunchButton = true;
                        }
                        else
                        {
                            //error dialog
                            ShowDialogIncompleteTreatmentData();
                            return;
                        }
                        break;
                    case 2: // cancel mode switch
                        return;
                    default:
                        break;
                }
            }
            // The mode is assigned before InitView, because InitView reads it to choose the
            // multi-die practice.
            CurrentProductionMode = mode;
            _treatmentView.ProductionMode = CurrentProductionMode;
            ClearHistory();
            InitView();
        }

        /// <summary>
        /// Handles the Execution of the DuplicateTreatment Command after the User clicked the Duplicate Tooldbar Button or used the KeyGesture
        /// After handling the Command dont forget to call the InvalidateCommand methode. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteDuplicateTreatment(object sender, ExecutedRoutedEventArgs e)
        {
            // With no filter file the dialog is skipped and the list stays empty, so only the job
            // record is duplicated and no files are copied.
            InitCADDataCopyFilter();
            IEnumerable<String> selectedImportedData = new List<string>();
            if (_duplicateFilterGroups != null)
            {
                var cadDataDirectory = CurrentTreatment.GetProjectAbsolutePath();
                var cadDataJobName = Path.GetFileNameWithoutExtension(CurrentTreatment.GetProjectFullName());
                selectedImportedData = FilterGroupSelectionDialog.Show("Duplicate.SelectFilterDefinitionsToApply", _duplicateFilterGroups.DuplicateFilters, optionalPathToCheck: cadDataDirectory, optionalFileBaseNameToCheck: cadDataJobName, optionalOwner: _treatmentView as Window);
                // A null result means the dialog was cancelled, which aborts before anything is
                // cloned or unlocked.
                if (selectedImportedData == null)
                {
                    return;
                }
            }
            // The original storage name is read before the clone is saved, because file names are
            // rewritten from it to the new name.
            var originalFileName = Path.GetFileNameWithoutExtension(CurrentTreatment.GetProjectFullName());
            ReleaseLock();
            var oldTraceId = CurrentTreatment.TraceId;
            Treatment oldTreatment = CurrentTreatment;
            var duplicateTreatment = CurrentTreatment.Clone() as Treatment;
            // RecordId 0, TrayNo 0 and an empty GUID make the save create a new record and project
            // instead of overwriting the source.
            duplicateTreatment.RecordId = 0;
            duplicateTreatment.TrayNo = 0; //CNCTSK-4436
	        duplicateTreatment.ProjectGUID = Guid.Empty;
            duplicateTreatment.Date = DateTime.Now;
            duplicateTreatment.ProhibitUsageOfMaterialIconsFromDisk = true;
            if (oldTreatment.EnforceHandleAsLocal)
            {
                //see CNCTSK-4542: if the original is handled as local, so should the duplicate, but with import detection excluded (thus remove path)
                duplicateTreatment.EnforceHandleAsLocal = false;
                duplicateTreatment.ImportedFromPath = null;
            }
            SetCurrentTreatment(duplicateTreatment, true, true);
            if (!SaveTreatment( true))
            {
                // On a failed save the original treatment is restored and its lock, released
                // above, is taken again.
                SetTreatment(oldTreatment, true);
                return;
            }


            ErrorReporting.AddSessionEvent($"Treatment {CurrentTreatment.TraceId} created as duplicate from {oldTraceId}");
            CanClickLaunchButton = true;

            _treatmentView.SetProjectFileSystemInfo(CurrentTreatment.GetProjectAbsolutePath(), CurrentTreatment.GetProjectId());

            var newFileName = CurrentTreatment.StorageName();
            var targetRelativePath = CurrentTreatment.StoragePath();
            StringBuilder failedCopies = new StringBuilder();
            var filesTransfered = new List<string>();
            foreach (var sourceFile in selectedImportedData)
            {
                // Example: with an old name "job_17" and a new name "job_18", "job_17_upper.stl"
                // (or "JOB_17_upper.stl") becomes "job_18_upper.stl". Every match in the file name
                // is replaced in any letter case, as the metadata references below are.
                var dest = Regex.Replace(Path.GetFileName(sourceFile), Regex.Escape(originalFileName), m => newFileName, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

                var targetFullName = Config.ApplicationSettings.DataStoragePath + "\\" + targetRelativePath + "\\" + dest;

                // The comparison ignores case so a file is never copied onto itself.
                if (!sourceFile.Equals(targetFullName, StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        // The copy overwrites existing files. Failures are collected and the rest
                        // are still copied, and only copied files take part in the reference
                        // rewrite below.
                        File.Copy(sourceFile, targetFullName, true); // copy directly to the target job folder
                        filesTransfered.Add(targetFullName);
                    }                    
                    catch (Exception ex)
                    {
                        failedCopies.AppendLine(string.Format(Config.Translation["FileCopyError"], sourceFile, targetFullName, ex.Message));
                    }
                }
            }
            if (failedCopies.Length > 0)
            {
                SolverenMessageBox.Show(failedCopies.ToString(), Config.Translation["Error"], MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            var message = "";
            MetaDataFileManager.ReplaceProjectNameReferencesInMetaDataFiles(originalFileName, newFileName, Path.Combine(Config.ApplicationSettings.DataStoragePath, targetRelativePath), filesTransfered, out message);
            if (!string.IsNullOrEmpty(message))
            {
                SolverenNotification.Show(Config.Translation["DuplicateActionFileCopyingFailed"] + Environment.NewLine + message, Config.Translation["Error.Title"], MessageBoxImage.Hand);
            }
            
        }

        private void InitCADDataCopyFilter()
        {
            if (_duplicateFilterGroups == null)
            {
                // The parsed filter description is cached in _duplicateFilterGroups. Missing or
                // broken files are reported every time a duplicate is started, because
                // _duplicateFilterGroups stays null.
                var filterPathFileName = Config.ApplicationSettings.ConfigDir + "\\duplicateFilterGroups.xml";
                if (File.Exists(filterPathFileName))
                {
                    var  xmlSerial = new XmlSerializer(typeof(DuplicateFilterGroupDescription));

                    try
                    {
                        using (var fs = new FileStream(filterPathFileName, FileMode.Open, FileAccess.Read))
                        {
                            _duplicateFilterGroups = xmlSerial.Deserialize(fs) as DuplicateFilterGroupDescription;
                        }
                        IsCADDataFileFilterInitialized = true;                        
                    }
                    catch (Exception e)
                    {
                        string msg = "An error occured while parsing duplicate filter group information file.\n\n File path: {0} \n\n Error details:\n{1}";
                        Config.Translation.TryTranslate("Duplicate.FilterGroupInfoFileParseError", ref msg);
                        SolverenMessageBox.Show(string.Format(msg, filterPathFileName, e.ToString()));
                    }
                }
                else
                {
                    string msg = "Cannot find duplicate filter group information file at path {0}.";
                    Config.Translation.TryTranslate("Duplicate.FilterGroupInfoFileNotFound", ref msg);
                    SolverenMessageBox.Show(string.Format(msg, filterPathFileName));
                }
            }
        }

        /// <summary>
        /// Determines whether the DuplicateTreatment Command can be executed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExecuteDuplicateTreatment(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanClickLaunchButton    // Treatment does not have unsaved data 
                    && _workingCopy != null        // No other treatment in working state has been created yet
                    && !_workingCopy.IsImported;
        }

        private void ExecutePrintTreatment(object sender, ExecutedRoutedEventArgs e)
        {
            // The report is built from a copy of the order whose header fields come from the
            // view, which may hold unsaved edits.
            Treatment printTreatment = (Treatment)_currentTreatment.Clone();
            printTreatment.TrayNo = _currentTreatment.TrayNo;
            printTreatment.Practice = _treatmentView.Practice;
            printTreatment.Technician = _treatmentView.Technician;
            printTreatment.Patient = _treatmentView.Patient;
            printTreatment.Date = _treatmentView.Date;
            printTreatment.Notes = _treatmentView.Notes;
            printTreatment.ToothList = _currentTreatment.ToothList;

            ErrorReporting.AddSessionEvent(string.Format("Generating job {0} print preview", _currentTreatment.TraceId));
            PrintPreview previewWindow = new PrintPreview();
            var document = ReportCreator.Create(printTreatment, _treatmentView.ToothSelectionControlAsImage, _treatmentView.MultiDieUnit);
            previewWindow.SuggestedStorageDirectory = _currentTreatment.GetProjectAbsolutePath();
            previewWindow.SuggestedFileName = _currentTreatment.StorageName();
            previewWindow.Document = document;
            SetDialog(previewWindow, true, true);
        }

        /// <summary>
        /// Handles the Execution of the NewState Command after the User clicked the NewStateToolbar Button or used the KeyGesture
        /// After handling the Command dont forget to call the InvalidateCommand methode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteCreateNewTreatment(object sender, ExecutedRoutedEventArgs e)
        {
            if (!VerifyCanCloseCurrentProjectAsNoDentalshareTasksAreRunning())
            {
                return;
            }

            //Task: Caution: The user may create a new treatment and needn’t save. In this case, unsaved data will be lost. 
            //To rule out data loss, the user must be made aware of. If there is an unsaved treatment in the working state 
            //and the user chose new treatment, display following message “Save Changes, current treatment has changes? 
            //- Save changes - Discard changes - cancel“. 
            //Current Implementation: if the user try to create a new treatment, he will be asked every time to save the unsaved 
            //changes (CanClickLaunchButton==false).
            if (TreatmentHasUnsavedChanges())
            {
                // Only two options are offered here, so case 2 is never returned. Both 1 and 2
                // discard.
                int ret = DentalConfig.MultiMessageBox.Show("TreatmentDataChanged", "TreatmentDataChanged.SaveChanges", "TreatmentDataChanged.DiscardChanges");
                switch (ret)
                {
                    case 1: //jump to case 2                        
                    case 2:
                        break;
                    case 0: // save changes                       
                        if (CanSaveTreatment())
                        {
                            if (!SaveTreatment( false))
                            {
                                return;
                            }
                            // After saving, the next workflow step is suggested before the view is
                            // reset.
                            SuggestWorkFlowStep(_treatmentView);
                            CanClickLaunchButton = false;
                        }
                        else
                        {
                            //error dialog
                            ShowDialogIncompleteTreatmentData();
                            return;
                        }
                        break;
                }
            }

            WPFToothSelectionControlv2.ToothSelectionControl.IDCheck();
            ClearHistory();
            InitView();
            ToothWorkParams.ResetFilter();
            ErrorReporting.AddSessionEvent("New treatment created");

        }

        private void ClearHistory()
        {
            // All per-job undo and change tracking is cleared so that nothing carries over into
            // the next treatment.
            _customDefinitions.Clear();
            _uncommittedChangesNumeric.Clear();
            _uncommittedChangesTextual.Clear();
            _uncommittedChangesDependentTextual.Clear();
            _lastUsedMaterialForTreatment.Clear();

            LastToothWork = null;
            lastToothWorkAction = WorkParamsLastAction.Undefined;
            LastModifiedToothId = null;
        }

        /// <summary>
        /// Determines whether the CreateNewTreatment Command can be executed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExecuteCreateNewTreatment(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region helpers

        private Practice PracticeSelector(Laboratory lab, LabModel labModel)
        {
            return PracticeSelector(lab, labModel, null);
        }

        private Practice PracticeSelector(Laboratory lab, LabModel labModel, string practiceNameFilter)
        {
            return PracticeSelector(lab, labModel, practiceNameFilter, null); 
        }
        private Practice PracticeSelector(Laboratory lab, LabModel labModel, String practiceNameFilter, String hintText)
        {
            PracticeSelectionWindow selectPractice = new PracticeSelectionWindow(lab, labModel, practiceNameFilter, hintText);
            selectPractice.Owner = Application.Current.MainWindow;
            // The main window is activated so the modal dialog shows in front of it. Cancel
            // returns null.
            Application.Current.MainWindow.Activate();

            if (selectPractice.ShowDialog() == true)
            {
                return selectPractice.SelectedPractice;
            }

            return null;
        }


        private Practice PracticeCreator(Laboratory lab, LabModel labModel, String practiceName, String adviceKeyword)
        {
            var practiceController = new PracticeController(lab, labModel);
            CreatePractice createPractice = new CreatePractice(lab, practiceName, practiceController, adviceKeyword);
            createPractice.Owner = Application.Current.MainWindow;
            createPractice.Owner.Activate();
            // A dialog result of null is treated as cancel, and the practice is read from the
            // controller only when the dialog is accepted.
            bool ret = createPractice.ShowDialog().GetValueOrDefault(false);
            if (ret == true)
            {
                return practiceController.CurrentPractice;
            }

            return null;
        }





        #endregion helpers

     
    }
}
