/*
 * Imports a scan export file chosen by the user into a new, unsaved Treatment, with one
 * routed-command handler for each of four formats (ScanImport01 to ScanImport04). Each import
 * handler runs the same steps in order. It closes the load window, picks a file, and runs a
 * format-specific converter against the lab whose LaboratoryId is 0, with the view's
 * PropertyChanged handler detached. It then reports warnings or failure and offers to save pending
 * changes. Finally it clears history, clears the lock column of the previously stored treatment,
 * and installs the new item, resetting the material cache and tool filter. After a successful
 * conversion the converter, or for ScanImport01 its parsed project, is kept in a field. The rest
 * covers the file dialog, filter strings, a pending-task check before closing a project, and the
 * save command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;	
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using DentalGUIHelper;
using NHibernate;
using NHIQuery = NHibernate.IQuery;

using DentalConfig;
using DentalConfig.FileFilters;
using DentalConfig.Utils;
using DentalDB.Configuration;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Controllers;
using DentalDB.DentalObjects.Utils;
using DentalDB.DentalObjects.Utils.Caching;
using DentalDB.Import.Common;
using DentalDB.Import.iTero;
using DentalDB.Import.iTero.Model;
using DentalDB.ThreeM;
using DentalDB.ToothWorkSelection.Views;
using DentalDB.Trios;
using DentalDB.ToothWorkSelection.Controllers;
using DentalDB.Views;
using DentalDB.Views.Interfaces;
using DentalDB.E4D;


namespace DentalDB.Controllers
{
    public partial class TreatmentController : AbstractController, IToothWorkSelectionController, ITreatmentPresenter, IJobCustomInfoFieldHistoryProvider, IFilterCustomFunctionHandlerFactory
    {
        /// <summary>
        /// Handler for the ScanImport01 command. The whole conversion sits in one try/catch, so any
        /// exception is reported, logged and shown, and the method returns with the current
        /// treatment untouched. The converter is written to the iTeroConverter field before
        /// conversion starts, so that field is replaced on every attempt, including failed ones.
        /// </summary>
        private void ExecuteCreateNewTreatmentFromiTero(object sender, ExecutedRoutedEventArgs e)
        {
            // Closes the load-treatment window before the file dialog appears; sender is only
            // passed through.
            CloseWindowControlHostedIn(sender);

            const string fileExt = ".xml";
            // Two filter entries: the first matches only exports whose names end in _v24.xml, the
            // second matches any export xml; ".xml" is the dialog's default extension.
            string fileFilter = "iTero projects (v 2.4)|itero_export_*_v24.xml";
            fileFilter += "|iTero projects (older/all)|itero_export_*.xml";
            string filename = SelectFileUsingSelectionDialog(fileExt, fileFilter, sender);

            Treatment newItem = null;

            // A null or empty path means the dialog was not confirmed; the else branch returns
            // without changing anything.
            if (!string.IsNullOrEmpty(filename))
            {
                try
                {
                    var sourceFile = filename;
                    // The converter receives two callbacks: an anonymous delegate wrapping the
                    // two-argument PracticeSelector, and PracticeCreator as a method group. The
                    // three other importers use the three-argument PracticeSelector overload
                    // instead.
                    iTeroConverter = new iTero2DentalProjectConverter(sourceFile, Config.ApplicationSettings.iTeroMappingDB, delegate(Laboratory laboratory, LabModel labModel) { return PracticeSelector(laboratory, labModel); }, PracticeCreator);
                    // The working copy's WorkParamsInfo is handed to the converter before Convert
                    // runs, so it is in place for the conversion.
                    iTeroConverter.EnforcedWorkParamsInfo = _workingCopy.WorkParamsInfo;
                    // The lab with LaboratoryId 0 is the lab passed to Convert. If the model's
                    // LabList has no such lab, the import stops here with a message, before any
                    // conversion and before the current treatment is touched.
                    var defaultLab = _model.LabList.FirstOrDefault(l => l.LaboratoryId == 0);
                    if (defaultLab == null)
                    {
                        var message = "Could not obtain default lab.";
                        // The English text is the value passed by ref to TryTranslate under the
                        // key ScanImport01.LabMissing, and whatever message holds afterwards is
                        // shown.
                        ConfigBase.Translation.TryTranslate("ScanImport01.LabMissing", ref message);
                        SolverenMessageBox.Show(message);
                        return;
                    }
                    // eStatus starts as Failed and details as empty; both are passed by ref, so
                    // Convert may overwrite them. A null result with the status left at Failed
                    // leads to the failure message below.
                    var eStatus = ImportStatus.Failed;
                    var details = "";
                    // The view's PropertyChanged handler is detached while Convert runs, so
                    // TreatmentView_PropertyChanged does not fire during conversion. Re-attaching
                    // it in finally keeps the view subscribed even when Convert throws.
                    _treatmentView.PropertyChanged -= TreatmentView_PropertyChanged;
                    try
                    {
                        newItem = iTeroConverter.Convert(_model, defaultLab, ref eStatus, ref details);
                    }
                    finally
                    {
                        _treatmentView.PropertyChanged += TreatmentView_PropertyChanged;
                    }
                    if (newItem != null)
					{
						string message = "";
						// Only Warning shows a message box here, filled with the source path and
						// the converter's details; Succeeded shows nothing in this switch, and any
						// other status with a non-null item also shows nothing.
						switch (eStatus)
						{
							case ImportStatus.Warning:
							
								message = "Treatment draft was created from i-Tero file {0}. Some data may not be proceeded and therefore are missing in project:\n{1}";
								ConfigBase.Translation.TryTranslate("ScanImport01.ImportedWithWarnings", ref message);
								SolverenMessageBox.Show(string.Format(message, sourceFile, details), ConfigBase.Translation["Warning"], MessageBoxButton.OK, MessageBoxImage.Exclamation);
								break;

							case ImportStatus.Succeeded:
								break;
						}
						// A success can still carry details text; in that case it is surfaced
						// through SolverenNotification with the translated warning title instead
						// of a message box.
						if (eStatus == ImportStatus.Succeeded && !string.IsNullOrEmpty(details))
						{
							SolverenNotification.Show(details, ConfigBase.Translation["Warning.Title"], MessageBoxImage.Exclamation);
						}
                        // Keeps the converter's parsed project in iTeroProject once a non-null
                        // item came back.
                        iTeroProject = iTeroConverter.iTeroProject;
                    }
                    else
                    {
                        string message = "";
                        // A null item produces a message only when the status is Failed. Example:
                        // if Convert returned null with status Warning, message stays "", nothing
                        // is shown, and the method still returns.
                        switch (eStatus)
                        {
                            case ImportStatus.Failed:
                                message = "An error occurred while creating job from iTero project.";
                                ConfigBase.Translation.TryTranslate("ScanImport01.ImportFailed", ref message);
                                break;
                        }
                        if (message != "")
                        {
                            SolverenMessageBox.Show(message);
                        }
                        return;
                    }
                }
                catch (Exception exception)
                {
                    // Any exception is wrapped with the file name and passed to ErrorReporting,
                    // logged with all inner-exception messages, and shown as a translated error
                    // using the outer exception's Message. The return leaves the current treatment
                    // unchanged.
                    ErrorReporting.HandleException(new Exception("scanimport01 project import failed:" + filename, exception), true);
                    _logSI01.Error(string.Format("An error occurred while creating a project from an iTero project {0}.\r\n{1}", filename, ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exception)));
                    SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("ScanImport01.ProjectImportFailed", filename, exception.Message), ConfigBase.Translation["Error"], MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            else
            {
                return;
            }

            // The unsaved-changes prompt comes only after a usable item exists, so a failed import
            // never asks. Choice 0 saves; any other result from MultiMessageBox continues without
            // saving.
            if (TreatmentHasUnsavedChanges())
            {
                int result = MultiMessageBox.Show("TreatmentDataChanged", new string[]{"TreatmentDataChanged.SaveChanges", "TreatmentDataChanged.DiscardChanges"});
                
                switch (result)
                {
                    case 0:
                        // If saving is not allowed, or SaveTreatment returns false, the method
                        // returns and the converted item is never installed.
                        if (CanSaveTreatment())
                        {
                            if (!SaveTreatment(false))
                            {
                                return;
                            }

                            // After a successful save, the workflow step suggestion is refreshed
                            // and launching is disabled.
                            SuggestWorkFlowStep(_treatmentView);
                            CanClickLaunchButton = false;
                        }
                        else
                        {
                            ShowDialogIncompleteTreatmentData();
                            return;
                        }
                        break;
                }
            }

            // The per-job undo and change tracking is cleared before the imported item becomes
            // current (as an unsaved job: its RecordId is 0).
            ClearHistory();

            // Records which import path was used as a session event for error reporting.
            ErrorReporting.AddSessionEvent("Treatment manually imported using scanimport01");

            // Only a treatment already stored (RecordId non-zero) is touched. The update runs as
            // raw SQL through an NHibernate session in its own transaction, committed before the
            // new item is installed.
            if (CurrentTreatment != null && CurrentTreatment.RecordId != 0)
            {
                ISession session = HibernateUtil.Instance.GetSession();
                ITransaction transaction = session.BeginTransaction();
                // unlock the current treatment by writing an empty string into database since it will no longer be exported
                session.CreateSQLQuery(@"Update Treatment set lockedby=:lockedBy where treatment_id=:id").SetString("lockedBy", "").SetInt64("id", CurrentTreatment.RecordId).ExecuteUpdate();
                transaction.Commit();
            }
            // CompleteImportedTreatmentData runs before SetCurrentTreatment, so the item is filled
            // in before it becomes current.
            CompleteImportedTreatmentData(newItem);
            SetCurrentTreatment(newItem, false, false);
            // The imported item is unsaved, so launching stays disabled; ExecuteSaveTreatment sets
            // CanClickLaunchButton back to true after a successful save.
            CanClickLaunchButton = false;
            // A fresh material-parameter cache replaces the one built for the previous treatment.
            _materialParamCache = new TreatmentMaterialParameterCache();
            ToothWorkParams.ResetFilter();

            // Notify the user that he needs to validate the project before to construct it, as the import cannot be complete
            SolverenMessageBox.Show(ConfigBase.Translation["ScanImport01.Warning.ValidateProjectBeforeConstruct"], 
                ConfigBase.Translation["Warning"], 
                MessageBoxButton.OK, 
                MessageBoxImage.Exclamation,
                MessageBoxResult.OK);
        }

        /// <summary>
        /// The command is always enabled; all checks (file choice, default lab, unsaved changes)
        /// happen inside the Execute handler.
        /// </summary>
        private void CanExecuteCreateNewTreatmentiTero(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Convenience overload that leaves the initial directory and title at the dialog's
        /// defaults.
        /// </summary>
        private string SelectFileUsingSelectionDialog(string defaultExt, string filter, object uiElement)
        {
            return SelectFileUsingSelectionDialog(defaultExt, filter, null, null, uiElement);
        }

        /// <summary>
        /// Each dialog option is set only when its argument is non-empty, so omitted options keep
        /// the Windows Forms defaults. The method returns FileName for OK and null for any other
        /// result, which callers test with IsNullOrEmpty.
        /// </summary>
        private string SelectFileUsingSelectionDialog(string defaultExt, string filter, string directory, string title, object uiElement)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            if (!string.IsNullOrEmpty(defaultExt))
            {
                dlg.DefaultExt = defaultExt;
            }
            if (!string.IsNullOrEmpty(filter))
            {
                dlg.Filter = filter;
            }
            if (!string.IsNullOrEmpty(directory))
            {
                dlg.InitialDirectory = directory;
            }
            if (!string.IsNullOrEmpty(title))
            {
                dlg.Title = title;
            }
            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                return dlg.FileName;
            }

            return null;
        }

        /// <summary>
        /// Closes the load-treatment window by delegating to CloseLoadTreatmentWindow.
        /// </summary>
        private void CloseWindowControlHostedIn(object sender)
        {
            CloseLoadTreatmentWindow();
        }

        /// <summary>
        /// Handler for the ScanImport02 command. Unlike ScanImport01, only Convert is guarded: its
        /// exceptions become the details text. With newItem still null, the failure path reports
        /// them through the translated ImportFailed message. The converter is stored in
        /// threeMProjectConverter only after a non-null result.
        /// </summary>
        private void ExecuteCreateNewTreatmentFromThreeM(object sender, ExecutedRoutedEventArgs e)
        {
            CloseWindowControlHostedIn(sender);

            var fileExt = ".xml";
            // Each configured extension gets a "*" prefix and the results are joined with ";".
            // Example: ".xml" and ".zip" give "*.xml;*.zip", so the filter is the label, then "|",
            // then "*.xml;*.zip". An extension without its dot, such as "xml", would give "*xml".
            var fileFilters = string.Join(";", Config.ApplicationSettings.ScanImport02DirectModeExtensions.Select(ext => "*" + ext).ToArray());
            var fileFilter = "3M Archive|" + fileFilters;
            string filename = SelectFileUsingSelectionDialog(fileExt, fileFilter, sender);

            Treatment newItem = null;

            if (!string.IsNullOrEmpty(filename))
            {
                var sourceFile = filename;
                // The selector callback here also receives the project filename, through the
                // three-argument PracticeSelector overload.
                var converter = new ThreeM2DentalProjectConverter(sourceFile, Config.ApplicationSettings.ThreeMMappingDB, (laboratory, labModel, projectFilename) => PracticeSelector(laboratory, labModel, projectFilename));
                converter.EnforcedWorkParamsInfo = _workingCopy.WorkParamsInfo;
                // Same default-lab rule as ScanImport01: without a lab whose LaboratoryId is 0 the
                // import stops before conversion.
                var defaultLab = _model.LabList.FirstOrDefault(l => l.LaboratoryId == 0);
                if (defaultLab == null)
                {
                    var message = "Could not obtain default lab.";
                    ConfigBase.Translation.TryTranslate("ScanImport02.LabMissing", ref message);
                    SolverenMessageBox.Show(message);
                    return;
                }
                var eStatus = ImportStatus.Failed;
                string details = "";
                // Detached for the duration of Convert and re-attached in finally, as in the other
                // import handlers.
                _treatmentView.PropertyChanged -= TreatmentView_PropertyChanged;
                try
                {
                    newItem = converter.Convert(_model, defaultLab, ref eStatus, ref details);
                }
                catch (Exception ex)
                {
                    details = ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex);
                }
                finally
                {
                    _treatmentView.PropertyChanged += TreatmentView_PropertyChanged;
                }

                if (newItem != null)
                {
                    switch (eStatus)
                    {
                        case ImportStatus.Warning:
                            // For ScanImport02 the source path and details are formatted straight
                            // into the translated warning text through StringFormat.
                            SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("ScanImport02.ImportedWithWarnings", sourceFile, details), ConfigBase.Translation["Warning"], MessageBoxButton.OK, MessageBoxImage.Warning);
                            break;

                        case ImportStatus.Succeeded:
                            break;
                    }
                    threeMProjectConverter = converter;
                }
                else
                {
                    string message = "";
                    switch (eStatus)
                    {
                        case ImportStatus.Failed:
                            // The failure message embeds the details, which may hold a caught
                            // exception's message chain.
                            message = ConfigBase.Translation.StringFormat("ScanImport02.ImportFailed", details);
                            break;
                    }
                    if (message != "")
                    {
                        SolverenMessageBox.Show(message, ConfigBase.Translation["Error"], MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return;
                }
            }
            else
            {
                return;
            }

            // Same save-or-discard prompt as ScanImport01: choice 0 saves, and a failed or
            // impossible save abandons the import.
            if (TreatmentHasUnsavedChanges())
            {
                int result = MultiMessageBox.Show("TreatmentDataChanged", new string[] { "TreatmentDataChanged.SaveChanges", "TreatmentDataChanged.DiscardChanges" });
                switch (result)
                {
                    case 0:
                        if (CanSaveTreatment())
                        {
                            if (!SaveTreatment(false))
                            {
                                return;
                            }
                            SuggestWorkFlowStep(_treatmentView);
                            CanClickLaunchButton = false;
                        }
                        else
                        {
                            ShowDialogIncompleteTreatmentData();
                            return;
                        }
                        break;
                }
            }

            ClearHistory();

            // Session event naming the ScanImport02 path.
            ErrorReporting.AddSessionEvent("Treatment manually imported using scanimport02");

            // Clears the lock column of the previously stored treatment, committed before the
            // imported item is installed.
            if (CurrentTreatment != null && CurrentTreatment.RecordId != 0)
            {
                ISession session = HibernateUtil.Instance.GetSession();
                ITransaction transaction = session.BeginTransaction();
                // unlock the current treatment by writing an empty string into database since it will no longer be exported
                session.CreateSQLQuery(@"Update Treatment set lockedby=:lockedBy where treatment_id=:id").SetString("lockedBy", "").SetInt64("id", CurrentTreatment.RecordId).ExecuteUpdate();
                transaction.Commit();
            }
            // The imported item is completed, installed as current, and the launch flag, material
            // cache and tool filter are reset, in the same order as ScanImport01.
            CompleteImportedTreatmentData(newItem);
            SetCurrentTreatment(newItem, false, false);
            CanClickLaunchButton = false;
            _materialParamCache = new TreatmentMaterialParameterCache();
            ToothWorkParams.ResetFilter();

            // Notify the user that he needs to validate the project before to construct it, as the import cannot be complete
            SolverenMessageBox.Show(ConfigBase.Translation["ScanImport02.Warning.ValidateProjectBeforeConstruct"], 
                ConfigBase.Translation["Warning"], 
                MessageBoxButton.OK, 
                MessageBoxImage.Warning,
                MessageBoxResult.OK);
        }

        private void CanExecuteCreateNewTreatmentThreeM(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Keys are wildcard patterns and values are display labels. A null or empty dictionary
        /// gives "All|*.*". With more than one entry, a combined entry comes first. Example:
        /// {"*.a":"A","*.b":"B"} with allText "All" gives "All|*.a;*.b|A|*.a|B|*.b". A single entry
        /// {"*.a":"A"} gives just "A|*.a". Entry order follows the dictionary's enumeration order.
        /// </summary>
        private string BuildFilterFromDictionary(Dictionary<string, string> supportedFormats,string allText)
        {
            if (supportedFormats == null || supportedFormats.Count == 0)
            {
                return "All|*.*";
            }
            string filter = "";
            // A null label for the combined entry falls back to "All".
            allText = allText ?? "All";
            if (supportedFormats.Count > 1)
            {
                filter = string.Format("{0}|{1}|", allText, string.Join(";", supportedFormats.Keys));
            }
            filter += string.Join("|", supportedFormats.Select(kv => string.Format("{0}|{1}", kv.Value, kv.Key)));
            return filter;
        }

        /// <summary>
        /// Handler for the ScanImport03 command. It builds its own OpenFileDialog whose patterns
        /// depend on the configured import mode. It passes an extra logger to Convert and turns a
        /// scan-data format detection error into a translated message naming the converter's
        /// project directory. The completeness warning at the end can be switched off per imported
        /// plugin id.
        /// </summary>
        private void ExecuteCreateNewTreatmentFromTrios(object sender, ExecutedRoutedEventArgs e)
        {
            CloseWindowControlHostedIn(sender);

            var dlg = new System.Windows.Forms.OpenFileDialog();
            var supportedFormats = new Dictionary<string, string>();

            // ScanImport03ImportMode is tested bit by bit, so both entries are added when both
            // Project and Archive are set. When neither is set, the dictionary stays empty and the
            // filter becomes "All|*.*".
            if ((Config.ApplicationSettings.ScanImport03ImportMode & ScanImport03ImportMode.Project) == ScanImport03ImportMode.Project)
                supportedFormats.Add("*.3ox", "TRIOS project file");

            if ((Config.ApplicationSettings.ScanImport03ImportMode & ScanImport03ImportMode.Archive) == ScanImport03ImportMode.Archive)
                supportedFormats.Add("*.3oxz", "TRIOS project archive");

            dlg.Filter = BuildFilterFromDictionary(supportedFormats, "All TRIOS");

            // Shown without an owner window; anything other than OK falls to the else branch and
            // returns unchanged.
            var result = dlg.ShowDialog();

            Treatment newItem = null;

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                var selectedFileProjectPath = dlg.FileName;
                var converter = new Trios2DentalProjectConverter(selectedFileProjectPath, Config.ApplicationSettings.TriosMappingDB, delegate (Laboratory laboratory, LabModel labModel, string projectFilename) { return PracticeSelector(laboratory, labModel, projectFilename); });
                converter.EnforcedWorkParamsInfo = _workingCopy.WorkParamsInfo;
                var defaultLab = _model.LabList.FirstOrDefault(l => l.LaboratoryId == 0);
                
                if (defaultLab == null)
                {
                    var message = "Could not obtain default lab.";
                    ConfigBase.Translation.TryTranslate("ScanImport03.LabMissing", ref message);
                    SolverenMessageBox.Show(message);
                    return;
                }
                
                var eStatus = ImportStatus.Failed;
                string details = "";
                _treatmentView.PropertyChanged -= TreatmentView_PropertyChanged;

                try
                {
                    // This converter's Convert overload also takes _logSI03, so the conversion can
                    // write to that log.
                    newItem = converter.Convert(_model, defaultLab, ref eStatus, ref details, _logSI03);
                }
                catch (TriosImportScanDataFormatDetectionError)
                {
                    details = ConfigBase.Translation.StringFormat("ScanImport03.ScanDataFormatCouldNotBeDetected", converter.TriosProjectDir);
                }
                catch (Exception ex)
                {
                    details = ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex);
                }
                finally
                {
                    _treatmentView.PropertyChanged += TreatmentView_PropertyChanged;
                }

                if (newItem != null)
                {
                    switch (eStatus)
                    {
                        case ImportStatus.Warning:
                            SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("ScanImport03.ImportedWithWarnings", selectedFileProjectPath, details), ConfigBase.Translation["Warning"], MessageBoxButton.OK, MessageBoxImage.Warning);
                            break;

                        case ImportStatus.Succeeded:
                            break;
                    }
                    // The converter is kept in a field only after a non-null result.
                    _triosProjectConverter = converter;
                }
                else
                {
                    string message = "";
                    switch (eStatus)
                    {
                        case ImportStatus.Failed:
                            // A failed ScanImport03 conversion shows the details, which may be the
                            // translated detection message or an exception's message chain.
                            message = ConfigBase.Translation.StringFormat("ScanImport03.ImportFailed", details);
                            break;
                    }
                    if (message != "")
                    {
                        SolverenMessageBox.Show(message, ConfigBase.Translation["Error"], MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return;
                }
            }
            else
            {
                return;
            }

            // Same save-or-discard prompt; a failed or impossible save leaves the previous
            // treatment current.
            if (TreatmentHasUnsavedChanges())
            {
                int saveChoice = MultiMessageBox.Show("TreatmentDataChanged", new string[] { "TreatmentDataChanged.SaveChanges", "TreatmentDataChanged.DiscardChanges" });

                switch (saveChoice)
                {
                    case 0:
                        if (CanSaveTreatment())
                        {
                            if (!SaveTreatment(false))
                            {
                                return;
                            }
                            SuggestWorkFlowStep(_treatmentView);
                            CanClickLaunchButton = false;
                        }
                        else
                        {
                            ShowDialogIncompleteTreatmentData();
                            return;
                        }
                        break;
                }
            }

            ClearHistory();

            ErrorReporting.AddSessionEvent("Treatment manually imported using scanimport03");

            // The previously stored treatment's lock is cleared in its own committed transaction
            // before the new item is installed.
            if (CurrentTreatment != null && CurrentTreatment.RecordId != 0)
            {
                ISession session = HibernateUtil.Instance.GetSession();
                ITransaction transaction = session.BeginTransaction();
                // unlock the current treatment by writing an empty string into database since it will no longer be exported
                session.CreateSQLQuery(@"Update Treatment set lockedby=:lockedBy where treatment_id=:id").SetString("lockedBy", "").SetInt64("id", CurrentTreatment.RecordId).ExecuteUpdate();
                transaction.Commit();
            }
            CompleteImportedTreatmentData(newItem);
            SetCurrentTreatment(newItem, false, false);
            CanClickLaunchButton = false;
            _materialParamCache = new TreatmentMaterialParameterCache();
            ToothWorkParams.ResetFilter();

            // Notify the user that he needs to validate the project before to construct it, as it can (possibly) not half reconstructed
            var showNotification = true;
            // newItem is non-null here because every null path returned earlier. The warning is
            // shown unless the item carries a non-empty ImportedPluginId and configuration
            // disables the completeness warning for that id; an empty id always shows it.
            if (!string.IsNullOrEmpty(newItem.ImportedPluginId))
            {
                showNotification = !Config.ApplicationSettings.IsCompletenessWarningDisabled(newItem.ImportedPluginId);
            }

            if (showNotification)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["ValidateProjectBeforeConstructWarning"], 
                ConfigBase.Translation["Warning"], 
                MessageBoxButton.OK, 
                MessageBoxImage.Warning,
                MessageBoxResult.OK);
            }
        }

        private void CanExecuteCreateNewTreatmentTrios(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// The pending-task check is skipped when the setting is off, because the &amp;&amp;
        /// short-circuits, and the method then returns true. Otherwise the current treatment's
        /// ProjectGUID is queried, and a null GUID is passed as Guid.Empty through
        /// GetValueOrDefault. _currentTreatment must be non-null whenever the setting is on.
        /// </summary>
        public bool VerifyCanCloseCurrentProjectAsNoDentalshareTasksAreRunning()
        {
            var taskPending = Config.ApplicationSettings.DentalShareCheckLongTaskIsRunningBeforeUnloadingProject
                    && DBDentalShareConnector.ConversationManager.Instance.IsAnyTaskPendingForProject(this._currentTreatment.ProjectGUID.GetValueOrDefault());
            
            // Notification for user
            if (taskPending)
            {
                // Shown only when a task is pending, right before returning false.
                SolverenNotification.Show("Dentalshare.WaitingForTaskToComplete",
                        "Information", MessageBoxImage.Information);
            }

            // We can close if no more pending tasks are sent for this project
            return !taskPending;
        }

        /// <summary>
        /// Import project from E4D project file selection
        /// </summary>
        private void ExecuteCreateNewTreatmentFromE4D(object sender, ExecutedRoutedEventArgs e)
        {
            // Handler for the ScanImport04 command; it follows the same flow as ScanImport03 with
            // a single file pattern and no per-exception-type handling.
            CloseWindowControlHostedIn(sender);

            var dlg = new System.Windows.Forms.OpenFileDialog();
            var supportedFormats = new Dictionary<string, string>();
            // With one dictionary entry, BuildFilterFromDictionary emits only
            // "label|summary*.xml", and the translated all-supported label is not used.
            supportedFormats.Add("summary*.xml", ConfigBase.Translation["ScanImport04.FileFormats.PMProjectFile"]);

            dlg.Filter = BuildFilterFromDictionary(supportedFormats, ConfigBase.Translation["ScanImport04.FileFormats.PMAllSupported"]);

            var result = dlg.ShowDialog();

            Treatment newItem = null;

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                var selectedFileProjectPath = dlg.FileName;
                // Uses the three-argument PracticeSelector overload, as ScanImport02 and
                // ScanImport03 do.
                var converter = new E4D2DentalProjectConverter(selectedFileProjectPath, Config.ApplicationSettings.E4DMappingDB, (laboratory, labModel, projectFilename) => PracticeSelector(laboratory, labModel, projectFilename));
                converter.EnforcedWorkParamsInfo = _workingCopy.WorkParamsInfo;
                // Conversion needs the lab with LaboratoryId 0; without it the handler returns
                // with a translated message.
                var defaultLab = _model.LabList.FirstOrDefault(l => l.LaboratoryId == 0);

                if (defaultLab == null)
                {
                    var message = "Could not obtain default lab.";
                    ConfigBase.Translation.TryTranslate("ScanImport04.LabMissing", ref message);
                    SolverenMessageBox.Show(message);
                    return;
                }

                var eStatus = ImportStatus.Failed;
                string details = "";
                // Detached around Convert and restored in finally so the view stays subscribed
                // even when conversion throws.
                _treatmentView.PropertyChanged -= TreatmentView_PropertyChanged;

                try
                {
                    newItem = converter.Convert(_model, defaultLab, ref eStatus, ref details);
                }
                catch (Exception ex)
                {
                    // Exceptions from Convert become the details text; newItem stays null and the
                    // failure branch reports it.
                    details = ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex);
                }
                finally
                {
                    _treatmentView.PropertyChanged += TreatmentView_PropertyChanged;
                }

                if (newItem != null)
                {
                    switch (eStatus)
                    {
                        case ImportStatus.Warning:
                            SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("ScanImport04.ImportedWithWarnings", selectedFileProjectPath, details), ConfigBase.Translation["Warning"], MessageBoxButton.OK, MessageBoxImage.Warning);
                            break;

                        case ImportStatus.Succeeded:
                            break;
                    }
                    // The converter is stored only after a successful conversion.
                    _e4dProjectConverter = converter;
                }
                else
                {
                    string message = "";
                    switch (eStatus)
                    {
                        case ImportStatus.Failed:
                            message = ConfigBase.Translation.StringFormat("ScanImport04.ImportFailed", details);
                            break;
                    }
                    if (message != "")
                    {
                        SolverenMessageBox.Show(message, ConfigBase.Translation["Error"], MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return;
                }
            }
            else
            {
                return;
            }

            // Same save-or-discard prompt as the other importers.
            if (TreatmentHasUnsavedChanges())
            {
                int saveChoice = MultiMessageBox.Show("TreatmentDataChanged", new string[] { "TreatmentDataChanged.SaveChanges", "TreatmentDataChanged.DiscardChanges" });

                switch (saveChoice)
                {
                    case 0:
                        if (CanSaveTreatment())
                        {
                            if (!SaveTreatment(false))
                            {
                                return;
                            }
                            SuggestWorkFlowStep(_treatmentView);
                            CanClickLaunchButton = false;
                        }
                        else
                        {
                            ShowDialogIncompleteTreatmentData();
                            return;
                        }
                        break;
                }
            }

            ClearHistory();

            ErrorReporting.AddSessionEvent("Treatment manually imported using scanimport04");

            // Clears the lock column of the previously stored treatment in a committed
            // transaction.
            if (CurrentTreatment != null && CurrentTreatment.RecordId != 0)
            {
                ISession session = HibernateUtil.Instance.GetSession();
                ITransaction transaction = session.BeginTransaction();
                // unlock the current treatment by writing an empty string into database since it will no longer be exported
                session.CreateSQLQuery(@"Update Treatment set lockedby=:lockedBy where treatment_id=:id").SetString("lockedBy", "").SetInt64("id", CurrentTreatment.RecordId).ExecuteUpdate();
                transaction.Commit();
            }
            CompleteImportedTreatmentData(newItem);
            SetCurrentTreatment(newItem, false, false);
            CanClickLaunchButton = false;
            _materialParamCache = new TreatmentMaterialParameterCache();
            ToothWorkParams.ResetFilter();

            // Notify the user that he needs to validate the project before to construct it, as it can (possibly) not half reconstructed
            var showNotification = true;
            // Same rule as ScanImport03: the warning is skipped only for a non-empty
            // ImportedPluginId whose completeness warning is disabled in configuration.
            if (!string.IsNullOrEmpty(newItem.ImportedPluginId))
            {
                showNotification = !Config.ApplicationSettings.IsCompletenessWarningDisabled(newItem.ImportedPluginId);
            }

            if (showNotification)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["ValidateProjectBeforeConstructWarning"],
                ConfigBase.Translation["Warning"],
                MessageBoxButton.OK,
                MessageBoxImage.Warning,
                MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Ability to import eD4 projects
        /// </summary>
        private void CanExecuteCreateNewTreatmentE4D(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ExecuteSaveTreatment(object sender, ExecutedRoutedEventArgs e)
        {
            // Computed before SaveTreatment, so it reflects the state prior to saving. It holds
            // only for a stored record (RecordId non-zero) with a ProjectGUID, unsaved changes,
            // and a partner send reported by the conversation manager. The && order keeps the
            // manager from being queried for new records and reads GUID.Value only when it has a
            // value.
            var treatmentHasBeenModified = (this._workingCopy.RecordId != 0)
                && this._workingCopy.ProjectGUID.HasValue
                && this.TreatmentHasUnsavedChanges()
                && DBDentalShareConnector.ConversationManager.Instance.IsSentToPartner(this._workingCopy.ProjectGUID.Value);

            // A failed save returns before the notice, and CanClickLaunchButton is left unchanged.
            if (!SaveTreatment(true))
            {
                return;
            }

            // After the save has succeeded, the flag computed beforehand decides whether the
            // modified-project notice is shown.
            if(treatmentHasBeenModified)
                SolverenMessageBox.Show(
                    ConfigBase.Translation["Dentalshare.ProjectHasBeenModified.Description"],
                    ConfigBase.Translation["Dentalshare.ProjectHasBeenModified.Title"],
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);

            // Launching becomes possible only after a successful save; the import handlers set
            // this flag back to false.
            CanClickLaunchButton = true;
            SuggestWorkFlowStep(_treatmentView);
        }

        private void CanExecuteSaveTreatment(object sender, CanExecuteRoutedEventArgs e)
        {
            // The same CanSaveTreatment rule that gates saving in the import prompts also enables
            // or disables this command.
            e.CanExecute = CanSaveTreatment();
        }
    }
}
