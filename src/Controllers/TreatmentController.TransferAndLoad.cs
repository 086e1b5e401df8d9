/*
 * Handles saving and file transfer for the current treatment, and picking a project file to
 * import. Before a save, the treatment editor's view and the working copy are merged into the
 * current treatment. That save is allowed only when practice, patient, teeth, mandatory parameters
 * and (if configured) technician are all set. Transfer commands send the current treatment's
 * project folder one of three ways: FTP upload with a server chooser, a queued share upload, or a
 * network copy. The load and import commands check or save pending work before opening a treatment
 * list or a project file dialog.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using log4net;
using DentalConfig;               // ApplicationSettings
using DentalConfig.FileFilters;      // IFilterCustomFunctionHandlerFactory
using DentalDB.Utils.FTP;
using ApplicationSettingsDB;
using DBDentalShareConnector;
using DentalDB.DataAccess;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Utils;
using DentalDB.Import.Common;
using DentalDB.Views;
using DentalDB.Views.Interfaces;
using DentalDB.DentalObjects.Controllers;
using DentalGUIHelper;
using System.Windows.Controls;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace DentalDB.Controllers
{
    /// <summary> Controller for all treatment-based stuff </summary>
    public partial class TreatmentController
        : AbstractController
        , ToothWorkSelection.Controllers.IToothWorkSelectionController
        , ITreatmentPresenter
        , IJobCustomInfoFieldHistoryProvider
        , IFilterCustomFunctionHandlerFactory
    {
        #region IToothWorkSelectionController Members

        /// <summary>
        /// Copies the view's fields and the working copy's teeth, parameters and custom infos into
        /// _currentTreatment. Returns false only when a patient that is not yet stored cannot be
        /// added; the treatment is then left partly updated and must not be saved.
        /// </summary>
        private bool GrabTreatmentFromView()
        {
            _currentTreatment.Practice = _treatmentView.Practice;
            // we already set the technican when the user chooses it and this may have saved the treatment to backup
            // while in any mode
                _currentTreatment.Technician = _treatmentView.Technician;

            // Check database. 
            // Do an 'import' if required.
            var patient = _treatmentView.Patient;
            // A patient with no practice is taken as not yet stored, so it is added under the
            // view's practice. The stored patient then replaces the view's patient, so the next
            // grab finds a practice and skips this step.
            if (patient != null && patient.Practice == null && _treatmentView.Practice != null)
            {
                string error;
                // On failure AddPatient returns null and fills error, which is shown before
                // returning false.
                patient = _model.AddPatient(_treatmentView.Practice, patient.FirstName, patient.LastName, out error);
                if (patient == null)
                {
                    SolverenMessageBox.Show(error);
                    return false;
                }
                _treatmentView.Patient = patient;
            }
            _currentTreatment.Patient = patient;
            _currentTreatment.Date = _treatmentView.Date;

            _currentTreatment.Notes = _treatmentView.Notes;
            //Grab ToothWorkList and marked as validated from view.
            _currentTreatment.ClearToothWorkList();

            // Work parameter info is taken from the working copy before the tooth list is rebuilt,
            // and UpdateWorkParams at the end of the method uses it.
            _currentTreatment.WorkParamsInfo = _workingCopy.WorkParamsInfo;

            // In Normal production mode each tooth gets its mesial connector flag from the view.
            // In every other mode it gets its die description instead, so the view's connector
            // marks are ignored there.
            foreach (var tw in _workingCopy.ToothList)
            {
                if (CurrentProductionMode == ProductionModes.Normal)
                {
                    var hasMesialConnector = _treatmentView.IsSetMesialConnector(tw.ToothId);
                    tw.MesialConnector = hasMesialConnector;
                }
                else
                    AddOrUpdateDieDescription(tw);
                _currentTreatment.AddToothWork(tw);
            }

#region apply changes to parameters in "pool" to ones with same keyword in working copy

            // create copy of old treatment parameters
            List<DataAccess.Model.Treatment.TreatmentParameters.ValuedTextualTreatmentParameter>
                oldValueList = new List<DataAccess.Model.Treatment.TreatmentParameters.ValuedTextualTreatmentParameter>
                (_currentTreatment.TreatmentParameterList);

            // apply new values from workingCopy TexParams to not changed texParams with the same keyword
            foreach (DataAccess.Model.Treatment.TreatmentParameters.ValuedTextualTreatmentParameter newValueParam in _workingCopy.TreatmentParameterList)
            {
                DataAccess.Model.Treatment.TreatmentParameters.ValuedTextualTreatmentParameter oldValueParam;
                // Parameters are matched by ParameterString, and only those already in the current
                // treatment are updated. A parameter that exists only in the working copy is not
                // added by this loop.
                oldValueParam = oldValueList.Find(p => p.ParameterString.Equals(newValueParam.ParameterString));
                if (oldValueParam != null)
                {
                    // The new value is written when the old one differs, is null, or has an
                    // enforced value. Example: old "A", new "A", no enforced value leaves it
                    // untouched; the same pair with an enforced value is still rewritten.
                    if(oldValueParam.EnforcedValueString != null || oldValueParam.ValueString == null || !oldValueParam.ValueString.Equals(newValueParam.ValueString))
                        oldValueParam.ValueString = newValueParam.ValueString;
                }
            }

            // create copy of old custom infos
            List<DataAccess.Model.Treatment.ValuedJobCustomInfoField>
                oldInfoList = new List<DataAccess.Model.Treatment.ValuedJobCustomInfoField>
                (_currentTreatment.CustomInfoFieldList);

            // apply new values from workingCopy CustomInfosTexParams to not changed customInfo with the same keyword
            foreach (DataAccess.Model.Treatment.ValuedJobCustomInfoField newValueParam in _workingCopy.CustomInfoFieldList)
            {
                DataAccess.Model.Treatment.ValuedJobCustomInfoField oldValueParam;
                // Custom info fields are matched by FieldId, with the same rule as parameters but
                // without an enforced-value case. Fields not already present in the current
                // treatment are skipped.
                oldValueParam = oldInfoList.Find(p => p.FieldId.Equals(newValueParam.FieldId));
                if (oldValueParam != null)
                {
                    if (oldValueParam.Value == null || !oldValueParam.Value.Equals(newValueParam.Value))
                        oldValueParam.Value = newValueParam.Value;
                }
            }

#endregion

            // Runs after the tooth list, parameters and custom infos are all replaced, so the
            // recomputed work parameters see the final state.
            _currentTreatment.UpdateWorkParams();
            return true;
        }

        /// <summary>
        /// Stores the view's die description in the tooth's textual parameter whose name comes from
        /// DieTextualParameterName. An existing parameter is reused and otherwise one is created
        /// and attached, so a tooth never carries two. The text is assigned even when it is null or
        /// empty.
        /// </summary>
        private void AddOrUpdateDieDescription(DataAccess.Model.Treatment.ToothWork tw)
        {
            var text = _treatmentView.GetDieDescriptionForDieId(tw.ToothId);
            DataAccess.Model.Treatment.Parameters.TextualToothWorkParameter txtParam = null;
            if (tw.ContainsTextualParameter(Config.ApplicationSettings.DieTextualParameterName))
            {
                txtParam = tw.GetTextualParameter(Config.ApplicationSettings.DieTextualParameterName);
            }
            else
            {
                txtParam = new DataAccess.Model.Treatment.Parameters.TextualToothWorkParameter()
                {
                    ParameterString = Config.ApplicationSettings.DieTextualParameterName
                };
                tw.AddItem(txtParam);
            }
            txtParam.ValueString = text;

        }

        /// <summary>
        /// Technician is required only when TechnicianSelectionRequired is on and the working copy
        /// exists and is not imported. Example: setting on, imported copy, no technician still
        /// passes. The save also needs at least one tooth and all mandatory parameter and custom
        /// info values set.
        /// </summary>
        private bool CanSaveTreatment()
        {
            var hasTechnician = (Config.ApplicationSettings.TechnicianSelectionRequired && _workingCopy != null &&
                _workingCopy.IsImported == false) ? _treatmentView.Technician != null : true;
            return _treatmentView.Practice != null &&
                _treatmentView.Patient != null &&
                hasTechnician &&
                _workingCopy != null &&
                _workingCopy.ToothList.Count > 0 &&
                DataAccess.Model.Treatment.TreatmentParameters.ValuedTextualTreatmentParameter
                    .AllTextualTreatmentParameterValuesSet(_workingCopy.TreatmentParameterList) && //checks also mandatory values
                DataAccess.Model.Treatment.ValuedJobCustomInfoField.AllValuesSet(_workingCopy.CustomInfoFieldList)
                    ;
        }
        #endregion

        #region External ICommand Interface
        /// <summary>
        /// Always uploads _currentTreatment, not a treatment picked elsewhere.
        /// </summary>
        private void ExecuteUploadTreatment(object sender, ExecutedRoutedEventArgs e)
        {
            TransferTreatmentFiles(_currentTreatment, FileTransferTypes.FTP);
        }
        private void CanExecuteUploadTreatment(object sender, CanExecuteRoutedEventArgs e)
        {
            // Upload, print, network copy and share upload all share CanClickLaunchButton as their
            // enabled state.
            e.CanExecute = CanClickLaunchButton;
        }

        private void CanPrint(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanClickLaunchButton;
        }
        #endregion

        #region Command Helpers

        /// <summary>
        /// Derives the local folder (forward slashes turned into backslashes), the project name
        /// without extension, and the original directory used as the remote sub-path. It stops with
        /// a message if the folder path is invalid, and records a session event before branching on
        /// the transfer type.
        /// </summary>
        private void TransferTreatmentFiles(DataAccess.Model.Treatment.Treatment treatment, FileTransferTypes transferType)
        {
            string projectDir = "";
            string projectName = "";
            string uploadAdditionalPath = "";
            projectDir = treatment.GetProjectAbsolutePath();
            projectDir = projectDir.Replace("/","\\");
            projectName = Path.GetFileNameWithoutExtension(treatment.GetProjectFullName());
            uploadAdditionalPath = treatment.GetProjectOriginalDirectory();

            if (!DentalDB.DentalObjects.Utils.Utils.IsValidPath(projectDir))
            {
                SolverenMessageBox.Show(@"Path '" + projectDir + @"' is invalid");
                return;
            }
            ErrorReporting.AddSessionEvent("TransferTreatmentFiles(Type=" + transferType + ")");
            switch (transferType)
            {
                case FileTransferTypes.FTP:
                    // The checksum file marks a past upload. Example: folder C:\Jobs\Case1 and
                    // project Case1 give C:\Jobs\Case1\Case1 plus FTPCheckSumFileExtension.
                    string checkSumFileName = Path.Combine(projectDir, projectName + Config.ApplicationSettings.FTPCheckSumFileExtension);
                    if (Config.ApplicationSettings.FTPWarnWhenAlreadyUploaded && File.Exists(checkSumFileName))
                    {
                        var response = MultiMessageBox.Show(ConfigBase.Translation["TreatmentAlreadyUploadedWarning"],
                            new string[] { "TreatmentAlreadyUploadedWarning.Duplicate", "TreatmentAlreadyUploadedWarning.Cancel" });
                        // Index 0 is the first button, Duplicate; either answer ends the method
                        // without uploading.
                        if (response == 0)
                        {
                            ExecuteDuplicateTreatment(null, null);
                        }
                        return;
                    }
                    // Null means no server config was found or the user cancelled the chooser.
                    FTPConfigDescriptor ftpSettings = GetFTPConfigDescriptorToUse();

                    if (ftpSettings == null)
                        return;

                    // The same checksum file name is passed on, so a finished upload can leave the
                    // marker tested above.
                    var ftp = new WpfFTP.FTP(ftpSettings.Keyword, ftpSettings.FileName, projectDir,
                        uploadAdditionalPath, (projectName + Config.ApplicationSettings.FTPCheckSumFileExtension));
                    ftp.StartUpload();
                    break;
                // The treatment and its normalized local folder are handed to the queued share
                // upload.
                case FileTransferTypes.DentalShare:
                    TransferTreatmentFiles_DentalShare(treatment, projectDir);
                    break;
                case FileTransferTypes.Network:
                    // Without the network copy config file nothing is copied and only a message is
                    // shown.
                    if (Config.ApplicationSettings.NetworkCopyingButton.IsConfigFilePresent() == false)
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["NetworkCopying.NoValidConfigFileFound"]);
                        return;
                    }
                    string settingsFile = Config.ApplicationSettings.NetworkCopyingButton.ConfigFileFullName;

                    string myCaseURL = "";
                    // The target is the resolved upload path alone when
                    // RemoveProjectDirectoryFromNetworkPath is set, otherwise that path plus the
                    // original directory. Example: X:\Cases and Case1 give X:\Cases\Case1.
                    if (Config.ApplicationSettings.NetworkCopyingButton.IsUploadPathValid())
                    {
                        if (Config.ApplicationSettings.NetworkCopyingButton.RemoveProjectDirectoryFromNetworkPath)
                        {
                            myCaseURL = Config.ApplicationSettings.NetworkCopyingButton.UploadPathResolved;
                        }
                        else
                        {
                            myCaseURL =
                                Path.Combine(Config.ApplicationSettings.NetworkCopyingButton.UploadPathResolved,
                                    uploadAdditionalPath);
                        }
                        // Copy errors are shown with their message and are not rethrown, so the
                        // command ends normally.
                        try
                        {
                            NetworkCopying.NetworkDriveCopier.SelectAndTransferFiles(
                                projectDir,
                                myCaseURL,
                                settingsFile,
                                (projectName + Config.ApplicationSettings.FTPCheckSumFileExtension),
                                _treatmentView.GetWindow());
                        }
                        catch (Exception ex)
                        {
                            SolverenMessageBox.Show(ConfigBase.Translation["NetworkCopying.CopyingFailed"] + Environment.NewLine + ex.Message);
                        }
                    }
                    else
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["NetworCopying.NoValidUploadPathProvided"]);
                    }
                    break;
            }
        }

        /// <summary>
        /// Queues the treatment folder for upload under its ProjectGUID. The upload-only warning is
        /// informational: after it is dismissed the upload still proceeds.
        /// </summary>
        private void TransferTreatmentFiles_DentalShare(DataAccess.Model.Treatment.Treatment treatment, string treatmentFullPath)
        {
            // check config file
            if (Config.ApplicationSettings.DentalShareUploadButton.IsConfigFilePresent() == false)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["DentalShareUpload.NoValidConfigFileFound"]);
                return;
            }
            if (Config.ApplicationSettings.DentalShareMode == DentalShareModeEnum.UploadOnly &&
                Config.ApplicationSettings.DentalShareWarnOnUploadIfDownloadIsDisabled)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["Dentalshare.DownloadModeDisabledWarning.Description"],
                                   ConfigBase.Translation["Dentalshare.DownloadModeDisabledWarning.Title"],
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            try
            {
                // launch the upload
                bool res = DentalShareUpload.QueueTreatmentForUpload(treatment.ProjectGUID, treatmentFullPath);
                // A false result is only logged as a warning; the user sees no message in this
                // case.
                if (res == false)
                {
                    _logDSI.WarnFormat("Could not queue treatment {0} for upload from path {1}", treatment.ProjectGUID, treatmentFullPath);
                }
            }
            catch (Exception ex)
            {
                // An exception shows a notification with the unique id, case id and path, then
                // goes to error reporting and the log.
                SolverenNotification.Show(ConfigBase.Translation.StringFormat("Dentalshare.UploadFailed", treatment.ProjectUniqueId, treatment.CaseId, treatmentFullPath),
                  "Error", MessageBoxImage.Error, true);
                ErrorReporting.HandleException(ex, true);
                _logDSI.ErrorFormat("An error occurred while queueing treatmment {0}/{1} from location {2} for upload. Error {3}",
                    treatment.ProjectGUID, treatment.ProjectUniqueId, treatmentFullPath, ex);
            }
        }
    
        /// <summary>
        /// Reads the FTP config file and returns a server description to upload to. No entries
        /// shows an error and returns null; exactly one is returned without asking; several open a
        /// chooser with a cancel entry.
        /// </summary>
        private FTPConfigDescriptor GetFTPConfigDescriptorToUse()
        {
            string configFile = Config.ApplicationSettings.FTPConfigFileFullName;
            List<FTPConfigDescriptor> ftpSettingsList = FTPConfigSelector.GetAvailFTPConfigDescriptors(configFile);

            if (ftpSettingsList == null || ftpSettingsList.Count == 0)
            {
                SolverenMessageBox.Show( ConfigBase.Translation.StringFormat("FTP.UploadSettingsNotFound", configFile),
                    "", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

            if (ftpSettingsList.Count == 1)
            {
                return ftpSettingsList[0];
            }

            // The name for each entry comes from the default translation when the keyword is
            // empty. Otherwise it comes from a per-keyword key, falling back to the keyword
            // itself. Example: keyword Lab2 looks up FTP.UploadLocation.Lab2.Name and shows Lab2
            // if that key is missing.
            var items = ftpSettingsList.Select(b =>
            {
                string name = "";
                if (string.IsNullOrEmpty(b.Keyword))
                {
                    name = ConfigBase.Translation["FTP.UploadLocation.Default.Name"];
                }
                else if (!ConfigBase.Translation.TryTranslate(
                    string.Format("FTP.UploadLocation.{0}.Name", b.Keyword), ref name))
                {
                    name = b.Keyword;
                }

                // A description in the config wins. Without one, an empty keyword uses the default
                // text, while a keyword with no translation leaves the description empty.
                string description = "";
                if (string.IsNullOrEmpty(b.Description))
                {
                    if (string.IsNullOrEmpty(b.Keyword))
                    {
                        description = ConfigBase.Translation["FTP.UploadLocation.Default.Description"];
                    }
                    else
                    {
                        ConfigBase.Translation.TryTranslate(
                        string.Format("FTP.UploadLocation.{0}.Description", b.Keyword), ref description);
                    }
                }
                else
                {
                    description = b.Description;
                }
                // Without a configured icon the icon comes from keyword-based or default icon
                // keys. A configured path is made absolute against the startup folder if relative,
                // and is loaded only when the file exists.
                BitmapSource icon = null;
                if (string.IsNullOrEmpty(b.Icon))
                {
                    if (!string.IsNullOrEmpty(b.Keyword))
                    {
                        icon = ConfigBase.Icon[
                            string.Format("FTP.UploadLocation.{0}.Icon", b.Keyword)];
                    }
                    else
                    {
                        icon = ConfigBase.Icon["FTP.UploadLocation.Default.Icon"];
                    }
                }
                else
                {
                    // Any error while loading the configured icon is swallowed, so the entry is
                    // shown with no icon instead of failing the chooser.
                    try
                    {
                        var path = b.Icon;
                        if (!Path.IsPathRooted(path))
                        {
                            path = System.Windows.Forms.Application.StartupPath + "\\\\" + path;
                        }
                        if (File.Exists(path))
                        {
                            path = Path.GetFullPath(path);
                            icon = IconProvider.LoadIconByFileName(path);
                        }
                    }
                    catch { }
                }
                return new MultiMessageBoxItemData(name, description, icon);

            }).ToList();
            items.Add(new MultiMessageBoxItemData(
                ConfigBase.Translation["FTP.CancelUpload"],
                ConfigBase.Translation["FTP.CancelUpload.Description"],
                ConfigBase.Icon["FTP.CancelUpload"]));

            var index = MultiMessageBox.Show(ConfigBase.Translation["FTP.SelectServer2Upload"], items);
            // The cancel entry is appended last, so an index equal to the last position means the
            // user cancelled, as does a box closed without a choice (-1); any other index maps
            // straight onto ftpSettingsList because the items were built in the same order.
            // Example: with 3 servers there are 4 items, and index 3 returns null.
            if (index < 0 || index >= items.Count - 1)
                return null;
            else
                return ftpSettingsList[index];
        }
          
        #endregion

        #region Move and Upload Configuration and Commands

        /// <summary>
        /// Copies _currentTreatment's folder to the configured network location.
        /// </summary>
        private void ExecuteNetworkCopyingTreatment(object sender, ExecutedRoutedEventArgs e)
        {
            // Move Button (to remote place)
            TransferTreatmentFiles(_currentTreatment, FileTransferTypes.Network);
        }
        private void CanExecuteNetworkCopyingTreatment(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanClickLaunchButton;
        }
        private void ExecuteDentalShareUploadTreatment(object sender, ExecutedRoutedEventArgs e)
        {
            // When this check returns true the command returns at once and no transfer is started.
            if (DentalShareUpload.CheckDentalShareUploadVersionIsRunning())
                return;
            
            TransferTreatmentFiles(_currentTreatment, FileTransferTypes.DentalShare);
        }

        private void CheckAndStarDentalshareUpload()
        {
        }

        private void CanExecuteDentalShareUploadTreatment(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanClickLaunchButton;
        }
        #endregion

        #region Load and Import Commands

        /// <summary>
        /// Nothing opens unless the check allows closing the current project. Otherwise a treatment
        /// list view wired to this controller is shown through SetDialog.
        /// </summary>
        private void ExecuteLoadTreatment(object sender, ExecutedRoutedEventArgs e)
        {
            if (!VerifyCanCloseCurrentProjectAsNoDentalshareTasksAreRunning())
                return;

            _loadTreatmentView = new TreatmentListView() { Controller = this };
            SetDialog(_loadTreatmentView, true, true, false);
        }

        private void CanExecuteLoadTreatment(object sender, CanExecuteRoutedEventArgs e)
        {
            // Loading is always enabled, whatever the treatment state.
            e.CanExecute = true;
        }

        /// <summary>
        /// Closes the window hosting the sender, then deals with unsaved changes. Discard (1)
        /// continues. Save (0) continues only if the treatment is complete and saving succeeds;
        /// otherwise it returns. Any other answer has no case and falls through to the import.
        /// </summary>
        private void ExecuteImportTreatment(object sender, ExecutedRoutedEventArgs e)
        {
            CloseWindowControlHostedIn(sender);
            if (TreatmentHasUnsavedChanges())
            {
                var response = MultiMessageBox.Show("TreatmentDataChanged",
                    new string[] { "TreatmentDataChanged.SaveChanges", "TreatmentDataChanged.DiscardChanges" });
                switch (response)
                {
                    case 1:
                        break;
                    case 0:
                        if (CanSaveTreatment())
                        {
                            if (!SaveTreatment(false))
                                return;
                        }
                        else
                        {
                            ShowDialogIncompleteTreatmentData();
                            return;
                        }
                        break;
                }
            }
            // The command parameter, if it is a string, selects keyword-specific dialog texts;
            // otherwise the defaults are used.
            string keyword = e.Parameter as string;
            string fileName = SelectTreatmentForImport(sender, keyword);
            if (fileName == null)
                return;

            // The chosen file is imported with settings built by CreateAutoSave.
            ImportTreatmentFromPath(ImportTreatmentSettings.CreateAutoSave(fileName));
        }

        /// <summary>
        /// Returns the chosen project file path, or null if the dialog returned nothing. A keyword
        /// switches the translation keys. Example: Scan uses
        /// DentalDB.Import.Scan.Filter.Description and DentalDB.Import.Scan.JobSelection.Title.
        /// </summary>
        private string SelectTreatmentForImport(object uiElementOrNull, string keyword = null)
        {
            string filterKey = "DentalDB.Import.Filter.Description";
            string titleKey = "DentalDB.Import.JobSelection.Title";
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                filterKey = string.Format("DentalDB.Import.{0}.Filter.Description", keyword);
                titleKey = string.Format("DentalDB.Import.{0}.JobSelection.Title", keyword);
            }
            string filterDescription = "dental project";
            // If the key has no translation, the filter text stays "dental project"; an
            // untranslated title stays empty.
            ConfigBase.Translation.TryTranslate(filterKey, ref filterDescription);
            // Gives a dialog filter such as "dental project|*.dentalProject", so only that
            // extension is offered.
            string filter = string.Format("{0}|*.dentalProject", filterDescription);
            string title = "";
            ConfigBase.Translation.TryTranslate(titleKey, ref title);

            string fileName = SelectFileUsingSelectionDialog(null, filter, Config.RegistryEditor.LastImportDir, title, uiElementOrNull);
            if (string.IsNullOrEmpty(fileName))
                return null;

            // The remembered folder is one level above the project folder, since each project has
            // its own folder. Example: C:\Jobs\Case1\Case1.dentalProject stores C:\Jobs. A project
            // folder with no parent is stored as-is.
            string projectDirectory = Path.GetDirectoryName(fileName);
            DirectoryInfo parentDirectory = Directory.GetParent(projectDirectory);
            string lastImportDir = parentDirectory == null ? projectDirectory : parentDirectory.FullName;
            Config.RegistryEditor.LastImportDir = lastImportDir;
            return fileName;
        }
        #endregion
    }
}
