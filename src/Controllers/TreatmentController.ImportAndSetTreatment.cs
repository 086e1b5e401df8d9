/*
 * Imports a dental project file as a treatment record and makes it the one being edited, and
 * switches the edited treatment safely. ImportTreatmentFromPath works out the project type, loads
 * the project either through DentalProjectLoader or through the reduced-project creator, and
 * matches the result against stored records by project GUID or by date, tray and lab. It then
 * saves the record and either reports the outcome or hands the treatment to SetTreatment. In
 * non-blocking mode, problems are written to ImportInfo and queued, and each ConflictResolveAction
 * calls ImportTreatmentFromPath again with the same settings object after changing a flag.
 * SetTreatment guards the switch with an unsaved-change prompt, a database lock and several
 * follow-up checks before it assigns CurrentTreatment.
 */
using System;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using DentalConfig;
using DentalConfig.FileFilters;
using static DentalDB.Config;
using DentalDB.Properties;
using DentalDB.ToothWorkSelection.Controllers;
using NHibernate;
using log4net;
using DentalDB.DentalObjects.Utils;
using DentalDB.DentalObjects;
using DentalGUIHelper;
using DentalDB.DataAccess.Model;
using System.IO;
using System.Collections.Generic;
using DentalDB.DataAccess.Model.Treatment;
using WPFToothSelectionControlv2;
using System.Windows.Threading;
using DentalDB.DataAccess;
using DentalDB.Import.Common;
using DentalDB.Persister.Loader;
using DentalDB.Views.Import;
using DentalDB.Persister.Common;
using DentalDB.Controllers;
using DentalDB.Views.Interfaces;
using GalaSoft.MvvmLight;
using System.Diagnostics;
using Microsoft.VisualBasic.FileIO;
using DentalDB.DentalObjects.Controllers;
using DentalDB.Utils;
using DentalDB.Views;
using System.IO.Compression;
using Itenso.Windows.Controls.ListViewLayout;

namespace DentalDB.Controllers
{
    /// <summary>
    /// Manages creation and adaptation of dentist orders in the Dental-DB
    /// provides methods to save orders to a file system database and to load
    /// and manage saved dentist orders from the database.
    /// </summary>
    public partial class TreatmentController : AbstractController, IToothWorkSelectionController, ITreatmentPresenter, IJobCustomInfoFieldHistoryProvider, IFilterCustomFunctionHandlerFactory
    {
        #region Import Methods & Code
        /// <summary>
        /// The settings object is mutated and then passed back in when a queued conflict is
        /// resolved, so its flags carry answers between passes. Results go to ImportInfo plus
        /// QueueForInteraction when UseNonBlockingInteraction is set, and to dialogs otherwise.
        /// </summary>
        internal void ImportTreatmentFromPath(ImportTreatmentSettings importSettings)
        {
            // The loader fills this by ref. If it is non-empty and no treatment was loaded, the
            // import failed; if it is non-empty and a treatment was loaded, the text is shown as a
            // warning.
            string errorMessage = "";

            Treatment importedTreatment = null;
            bool useDBTreatmentLoader = false;
            bool useFileBasedTreatmentLoader = false;
            {
                // An enforced type skips detection entirely. Only Lite selects the file-based
                // path, and any other enforced value uses the DB loader. The conflict action below
                // sets this value, so on the second pass detection is not tried again.
                if (importSettings.EnforcedProjectType != null)
                {
                    useFileBasedTreatmentLoader = importSettings.EnforcedProjectType == DentalProjectType.Lite;
                }
                else
                {
                    try
                    {
                        // Detection can throw. In that case the user picks the type, either later
                        // through the queue or immediately in a dialog.
                        useFileBasedTreatmentLoader = DentalProjectLoadHelper.IsUseRecipientMaterialConfiguration(importSettings.DentalProjectUri);
                    }
                    catch (Exception)
                    {
                        if (importSettings.UseNonBlockingInteraction)
                        {
                            importSettings.ImportInfo.ImportState = ImportState.Conflict;
                            importSettings.ImportInfo.Error = ConfigBase.Translation["DentalDB.Import.DentalProjectTypeSelectionRequired"];
                            // When run later, the prompt maps choice 0 to Standard and 1 to Lite,
                            // then re-enters the import. Cancel or any other result simply ends,
                            // leaving the import unresolved.
                            importSettings.ImportInfo.ConflictResolveAction = () =>
                                {
                                    var selectedProjectType = MultiMessageBox.Show("Warning.Title", "DentalDB.Import.DentalProjectTypeDetectionFailed", (Window)null, "DentalDB.Import.DentalProjectTypeDetectionFailed.Standard", "DentalDB.Import.DentalProjectTypeDetectionFailed.RecipientMaterialConfiguration", "DentalDB.Import.DentalProjectTypeDetectionFailed.Cancel" );
                                    switch (selectedProjectType)
                                    {
                                        case 0:
                                            importSettings.EnforcedProjectType = DentalProjectType.Standard;
                                            break;
                                        case 1:
                                            importSettings.EnforcedProjectType = DentalProjectType.Lite;
                                            break;
                                        default:
                                            return;
                                    }

                                    ImportTreatmentFromPath(importSettings);
                                };

                            importSettings.QueueForInteraction();

                            return;
                        }

                        // In blocking mode the answer sets the loader flag directly. Any result
                        // other than 0 or 1 ends the import without a message.
                        var choice = MultiMessageBox.Show("Warning.Title", "DentalDB.Import.DentalProjectTypeDetectionFailed", (Window)null, "DentalDB.Import.DentalProjectTypeDetectionFailed.Standard", "DentalDB.Import.DentalProjectTypeDetectionFailed.RecipientMaterialConfiguration", "DentalDB.Import.DentalProjectTypeDetectionFailed.Cancel");
                        switch (choice)
                        {
                            case 0:
                                useFileBasedTreatmentLoader = false;
                                break;
                            case 1:
                                useFileBasedTreatmentLoader = true;
                                break;
                            default:
                                return;
                        }
                    }
                }

                // The type is now known, so it is checked against the types the caller allows. A
                // Lite project is refused when Lite is not permitted.
                if (useFileBasedTreatmentLoader && (!importSettings.IsDentalProjectTypeSupported(DentalProjectType.Lite)))
                {
                    if (importSettings.UseNonBlockingInteraction)
                    {
                        importSettings.ImportInfo.ImportState = ImportState.Error;
                        importSettings.ImportInfo.Error = ConfigBase.Translation["DentalDB.Import.DentalProjectLiteNotAllowed"];
                        importSettings.QueueForInteraction();
                    }
                    else
                    {
                    SolverenMessageBox.Show(ConfigBase.Translation["DentalDB.Import.DentalProjectLiteNotAllowed"], ConfigBase.Translation["Error.Title"], MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    return;
                }

                // A standard project is refused when only Lite is permitted.
                if ((!useFileBasedTreatmentLoader) && (!importSettings.IsDentalProjectTypeSupported(DentalProjectType.Standard)))
                {
                    if (importSettings.UseNonBlockingInteraction)
                    {
                        importSettings.ImportInfo.ImportState = ImportState.Error;
                        importSettings.ImportInfo.Error = ConfigBase.Translation["DentalDB.Import.DentalProjectLiteOnlyAllowed"];
                        importSettings.QueueForInteraction();
                    }
                    else
                    {
                    SolverenMessageBox.Show(ConfigBase.Translation["DentalDB.Import.DentalProjectLiteOnlyAllowed"], ConfigBase.Translation["Error.Title"], MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    return;
                }

                try
                {
                    if (useFileBasedTreatmentLoader)
                    {
                        // This path produces no importedTreatment and no errorMessage, so the null
                        // check below returns quietly. The creator finishes the work through its
                        // own success event.
                        CreateTreatmentFromReducedDentalProject(importSettings);
                    }
                    else
                    {
                        DentalProjectLoader loader = new DentalProjectLoader();

                        // A caller-supplied lookup takes precedence. Otherwise
                        // GetLabForImportedTreatment asks the user for the lab through a dialog.
                        Func<DentalProjectImportInfos, Laboratory> lookupLabDelegate = importSettings.LookupLabDelegate ?? GetLabForImportedTreatment;
                        // Background imports take a default material configuration copy without
                        // prompting. Foreground imports ask the user through the selection
                        // control.
                        if (importSettings.RunInBackground)
                        {
                            loader.MaterialConfigurationSelector = () => { return WorkParamsInfo.GetDefaultCopy(); };
                        }
                        else
                        {
                            loader.MaterialConfigurationSelector = () => { return WorkParamsSelectionControl.SelectWorkParams(null); };
                        }

                        // The loader gets GetTreatmentByOptions to find already stored treatments,
                        // the default lab as a fallback, and the two force flags. Those flags are
                        // set by the conflict actions below so that a repeated pass accepts the
                        // overwrite.
                        importedTreatment = loader.LoadTreatment(
                            importSettings.DentalProjectUri,
                            lookupLabDelegate,
                            GetTreatmentByOptions,
                            _model.DefaultLaboratory,
                            importSettings.RunInBackground,
                            importSettings.ForcePatientNameUpdate,
                            importSettings.ForcePatientDateOfBirthUpdate,
                            ref errorMessage);
                    }
                }
                catch(PatientNameMismatchException pex)
                {
                    // In non-blocking mode a name mismatch becomes a conflict. Choosing overwrite
                    // (0) sets ForcePatientNameUpdate and runs the whole import again; any other
                    // choice leaves it unresolved.
                    if(importSettings.UseNonBlockingInteraction)
                    {
                        importSettings.ImportInfo.ImportState = ImportState.Conflict;
                        importSettings.ImportInfo.Error = ConfigBase.Translation["DentalProjectImport.PatientNameMismatch"];
                        importSettings.ImportInfo.ConflictResolveAction = () =>
                            {
                                int choice = MultiMessageBox.Show(pex.Message,
                            "DentalProjectImport.LocalPatientNameDiffers.OverwriteExisting",
                            "DentalProjectImport.LocalPatientNameDiffers.Cancel" );

                                if (choice == 0)
                                {
                                    importSettings.ForcePatientNameUpdate = true;
                                    ImportTreatmentFromPath(importSettings);
                                }
                            };

                        importSettings.QueueForInteraction();
                    }
                }
                catch (PatientDateOfBirthMismatchException pex)
                {
                    // Same handling as the name mismatch above, but it sets
                    // ForcePatientDateOfBirthUpdate before the retry.
                    if (importSettings.UseNonBlockingInteraction)
                    {
                        importSettings.ImportInfo.ImportState = ImportState.Conflict;
                        importSettings.ImportInfo.Error = ConfigBase.Translation["DentalProjectImport.PatientDateOfBirthMismatch"];
                        importSettings.ImportInfo.ConflictResolveAction = () =>
                        {
                            int choice = MultiMessageBox.Show(pex.Message,
                            "DentalProjectImport.LocalPatientDateOfBirthDiffers.OverwriteExisting",
                            "DentalProjectImport.LocalPatientDateOfBirthDiffers.Cancel");
                            if (choice == 0)
                            {
                                importSettings.ForcePatientDateOfBirthUpdate = true;
                                ImportTreatmentFromPath(importSettings);
                            }
                        };

                        importSettings.QueueForInteraction();
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure is appended to the loader's messages, so the
                    // null-treatment branch below reports it.
                    errorMessage = errorMessage + Environment.NewLine + DentalDB.DentalObjects.Utils.Utils.ExpandExceptionMessage(ex);
                }

                // Without a treatment, the import reports only when there is text to show. An
                // empty errorMessage ends silently, as it does after the file-based path.
                if (importedTreatment == null)
                {
                    if (!String.IsNullOrEmpty(errorMessage))
                    {
                        // This English header stays in place when TryTranslate finds no entry for
                        // the key, because it only overwrites the ref string on success.
                        string BaseErrorText = "Cannot import treatment. Details:  " + System.Environment.NewLine;
                        ConfigBase.Translation.TryTranslate("DentalDB.Import.Error.ImportErrorHeader", ref BaseErrorText);
                        // Background with non-blocking stores the error on ImportInfo. Background
                        // without it only traces. Foreground shows a modal error box.
                        if (importSettings.RunInBackground)
                        {
                            if (importSettings.UseNonBlockingInteraction)
                            {
                                importSettings.ImportInfo.ImportState = ImportState.Error;
                                importSettings.ImportInfo.Error = BaseErrorText + System.Environment.NewLine + errorMessage;
                                importSettings.QueueForInteraction();
                            }
                            else
                            {
                            System.Diagnostics.Trace.WriteLine(BaseErrorText + System.Environment.NewLine + errorMessage);
                        }
                        }
                        else
                        {

                            SolverenMessageBox.Show(BaseErrorText + System.Environment.NewLine + errorMessage,
                                ConfigBase.Translation["Error.Title"], MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }

                    return;
                }

                // A treatment came back, but the loader left messages, so they are treated as
                // warnings and the import continues. In background mode they replace
                // ImportInfo.Error, or are traced when there is no ImportInfo.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    if (importSettings.RunInBackground)
                    {
                        if (importSettings.ImportInfo == null)
                        {
                            Trace.WriteLine(errorMessage);
                        }
                        else
                        {
                        importSettings.ImportInfo.Error = errorMessage;
                    }
                    }
                    else
                    {
                        DentalGUIHelper.SolverenNotification.Show(errorMessage, "Information", MessageBoxImage.Warning, true);
                    }
                }

                long recordID = 0;
                bool isTreatmentExisting = false;
                Treatment existingTreatment = null;

                // A project GUID identifies the stored record directly and yields
                // existingTreatment. Otherwise the match uses date, tray number and lab id, and
                // only the record id comes back. recordID stays 0 when nothing matches.
                if (importedTreatment.ProjectGUID != null)
                {
                    existingTreatment = DAOFactory.TreatmentDAO.GetTreatmentByProjectGUID(importedTreatment.ProjectGUID.Value);
                    isTreatmentExisting = existingTreatment!=null;
                    if (existingTreatment!=null)
                    {
                        recordID = existingTreatment.RecordId;
                    }
                }
                else
                {
                    isTreatmentExisting = DAOFactory.TreatmentDAO.TreatmentExists(
                        importedTreatment.Date,
                        importedTreatment.TrayNo,
                        importedTreatment.Practice.Laboratory.LaboratoryId,
                        ref recordID);
                }

                // Multi-die treatments with valid tooth data are refused while multi-die is
                // disabled in the settings.
                if (importedTreatment.IsToothDataValid && importedTreatment.IsMultiDieTreatment && !Config.ApplicationSettings.MultiDieEnabled)
                {                    
                    if (importSettings.UseNonBlockingInteraction)
                    {
                        importSettings.ImportInfo.ImportState = ImportState.Error;
                        importSettings.ImportInfo.Error = "Unsupported format/production mode.";
                        importSettings.QueueForInteraction();
                    }
                    else
                    {
                    SolverenMessageBox.Show("Unsupported format/production mode.");
                    }
                    return;
                }

                bool selectTreatment = false;

                if (isTreatmentExisting)
                {
                    // This is true only when a GUID match exists and differs in more than date and
                    // notes. A match found by date, tray and lab leaves existingTreatment null, so
                    // it counts as identical and is overwritten without a prompt.
                    bool treatmentsDifferBesidesDate = ((existingTreatment!=null)&&(!existingTreatment.IsSameExceptDateAndNotes(importedTreatment)));

                    if (importSettings.RunInBackground)
                    {
                        // When the matched record is the working copy open in the editor and the
                        // import differs from it, the user must choose. Reload (0) sets
                        // selectTreatment so SetTreatment later skips its unsaved-change prompt.
                        // Reject (1) ends the import. Any other result continues without
                        // selecting.
                        if (importSettings.ImportInfo == null || (importSettings.ImportInfo != null && importSettings.OverrideSilenty))
                        {
                            // The treatment is loaded -> notice user
                            if (recordID > 0
                                && _workingCopy != null
                                && _workingCopy.RecordId == recordID)
                            {
                                if (!_workingCopy.Equals(importedTreatment))
                                {
                                    // treatment is modified from outside give user interactive chance
                                    int result = MultiMessageBox.Show("DentalDB.Import.ProjectModifiedOutside", "DentalDB.Import.ProjectModifiedOutside.Reload", "DentalDB.Import.ProjectModifiedOutside.Reject" );
                                    switch (result)
                                    {
                                        case 0:
                                            // reload
                                            selectTreatment = true;
                                            break;
                                        case 1:
                                            // reject
                                            return;
                                    }
                                }
                            }
                        }

                        // Taking the stored record id makes the save update that row. The existing
                        // ImportedFromPath is also kept, so the stored source location does not
                        // change.
                        if (importSettings.OverrideSilenty || !treatmentsDifferBesidesDate)
                        {
                            importedTreatment.RecordId = recordID;
                            if (existingTreatment != null)
                            {
                                importedTreatment.ImportedFromPath = existingTreatment.ImportedFromPath;
                            }
                        }
                        else
                        {
                            // Differing content in non-blocking mode becomes a warning.
                            // OverrideSilenty is set first so that, once resolved, the repeated
                            // pass takes the overwrite branch above.
                            if (importSettings.UseNonBlockingInteraction)
                            {
                                importSettings.ImportInfo.ImportState = ImportState.Warning;

                                importSettings.OverrideSilenty = true;

                                importSettings.ImportInfo.ConflictResolveAction = () =>
                                {
                                    ImportTreatmentFromPath(importSettings);
                                };
                                importSettings.ImportInfo.ProjectState = ProjectState.Updated;
                                importSettings.QueueForInteraction();

                                return;
                            }
                        }
                    }
                    else
                    {
                        // A foreground import asks only when the content differs. The default
                        // answer is No, and anything other than Yes aborts the import.
                        if (treatmentsDifferBesidesDate)
                        {
                            errorMessage = "Treatment already exits. Would you like to override it?" + Environment.NewLine +
                                " If not treatment import will be aborted.";

                            ConfigBase.Translation.TryTranslate("DentalDB.Import.Error.EntryAlreadyExists", ref errorMessage);

                            MessageBoxResult result = SolverenMessageBox.Show(errorMessage, "",
                                MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);

                            // Cancel Import
                            if (result != MessageBoxResult.Yes)
                            {
                                return;
                            }
                        }
                        // override
                        importedTreatment.RecordId = recordID;
                    }
                }
                else
                {
                    // A new record from a DentalShareImportInfo stores its source path relative to
                    // the received-data folder. MakePathRelativeTo rewrites the local copy by ref.
                    if (importSettings.ImportInfo != null)
                    {
                        if (importSettings.ImportInfo is DentalShareImportInfo)
                        {
                                string relativeProjectPath4ImportedTreatment = importedTreatment.ImportedFromPath;
                                ConfigBase.MakePathRelativeTo(ref relativeProjectPath4ImportedTreatment,
                                    Config.ApplicationSettings.DataStoragePathReceived);
                                importedTreatment.ImportedFromPath = relativeProjectPath4ImportedTreatment;
                        }

                        importSettings.ImportInfo.ProjectState = ProjectState.Normal;
                    }
                }

                // Alrighty... Save if everything is fine
                if (importSettings.SaveOnImport)
                {
                    // The share status is copied onto the treatment so it is saved together with
                    // it.
                    if (importSettings.ImportInfo != null)
                    {
                        if (importSettings.ImportInfo is DentalShareImportInfo)
                        {
                            importedTreatment.DentalshareStatus = ((DentalShareImportInfo)importSettings.ImportInfo).LastStatus;
                        }
                    }

                    if (importSettings.RunInBackground)
                    {
                        // Background imports are saved as unread. SetTreatment clears the flag
                        // when the record is opened.
                        importedTreatment.IsUnread = true;
                    }

                    // Saving goes through a TreatmentSaver, and SaveImportedTreatment shows its
                    // message on failure.
                    TreatmentSaver ts = new DBTreatmentSaver();
                    if (useDBTreatmentLoader)
                        ts = new FileTreatmentSaver(ts);

                    // A failed save shows the saver's message and ends the import, so it is
                    // not reported as imported.
                    if (!SaveImportedTreatment(ts, importedTreatment))
                    {
                        return;
                    }
                    // SetTreatment checks this flag before showing the enforced antagonist
                    // warning.
                    importedTreatment.TreatmentSaved = true;

                    if (useDBTreatmentLoader)
                    {
                        string originalDentalProjectUri = importSettings.DentalProjectUri;
                        string sourceFolder = Path.GetDirectoryName(originalDentalProjectUri);
                        string targetFolder = importedTreatment.GetProjectAbsolutePath();

                        DentalConfig.Utils.FileUtil.CopyFolder(sourceFolder, targetFolder, true, new HashSet<string>() { originalDentalProjectUri });

                        var targetFolderDentalProjectFilePath = Path.Combine(targetFolder, Path.GetFileName(originalDentalProjectUri));
                        File.Copy(originalDentalProjectUri, targetFolderDentalProjectFilePath + ".orig", true);
                    }
                }

                // selectTreatment is true only after the user chose to reload an outside change.
                // In that case the treatment is always opened, and no notice or queue entry is
                // written.
                if (!selectTreatment)
                {
                    // A background import that need not be shown ends here. It records the id,
                    // path and Updated or Normal state, and clears any pending conflict action so
                    // the finished entry cannot trigger a re-import.
                    if (importSettings.RunInBackground && !importSettings.EnforceShowOnImportFinished)
                    {
                        if (importSettings.ImportInfo != null)
                        {
                            importSettings.ImportInfo.TreatmentId = importedTreatment.RecordId;
                            importSettings.ImportInfo.ImportState = ImportState.Normal;

                            importSettings.ImportInfo.ProjectPath = importedTreatment.GetProjectAbsolutePath();

                            importSettings.ImportInfo.ConflictResolveAction = null;
                            importSettings.ImportInfo.ProjectState = isTreatmentExisting ? ProjectState.Updated : ProjectState.Normal;

                            importSettings.QueueForInteraction();
                        }
                        return;
                    }

                    if (!importSettings.EnforceShowOnImportFinished)
                    {
                        // {0} receives the project URI; a translation of this key must keep that
                        // placeholder for String.Format.
                        string s = "Treatment from path {0} has been successfully imported!";
                        ConfigBase.Translation.TryTranslate("DentalDB.Import.ImportSuccessed", ref s);
                        DentalGUIHelper.SolverenNotification.Show(
                            String.Format(s, importSettings.DentalProjectUri), ConfigBase.Translation["DentalDB.ImportSucceeded"], MessageBoxImage.Information, true);
                    }
                }

                // Passing selectTreatment as the skip flag means an outside-change reload bypasses
                // the unsaved-change prompt and the same-record early return.
                SetTreatment(importedTreatment, selectTreatment);
            }

        }

        /// <summary>
        /// Builds a treatment from a reduced project. Manual imports use the current material
        /// configuration, and automatic ones use a default copy. The creator gets this controller
        /// as presenter only for foreground imports. The success handler is attached before Run, so
        /// it is in place even if Run raises the event before returning.
        /// </summary>
        internal void CreateTreatmentFromReducedDentalProject(ImportTreatmentSettings settings)
        {
            WorkParamsInfo workParamsInfo = null;

            if (settings.ImportMode == ImportMode.Manual)
            {
                workParamsInfo = CurrentWorkParamsInfo;
            }
            else
            {
                workParamsInfo = WorkParamsInfo.GetDefaultCopy();
            }

            TreatmentCreatorFromReducedDentalProject creator = new TreatmentCreatorFromReducedDentalProject(
                settings, workParamsInfo, _model, settings.RunInBackground ? null : (ITreatmentPresenter)this);

            creator.TreatmentCreatedSuccesfully += (ii) =>
            {
                // An automatic import deletes the whole source folder after success. A failed
                // delete is only logged, so the import still counts as done.
                if (settings.ImportMode == ImportMode.Automatic)
                {
                    // Delete imported files and folder if successfully imported
                    var projectFolder = System.IO.Path.GetDirectoryName(ii.DentalProjectUri);
                    try
                    {
                        _logDPAI.DebugFormat("Removing folder containing project data to import. Folder {0}.", projectFolder);
                        System.IO.Directory.Delete(projectFolder, true);
                        _logDPAI.DebugFormat("folder containing project data to import removed. Folder {0}.", projectFolder);
                    }
                    catch (Exception ex)
                    {
                        _logDPAI.ErrorFormat("An error occurred removing folder containing project data to import. Folder {0}. {1}", projectFolder, ex);
                    }
                }

                // The created treatment is opened only on request, and it skips the unsaved-change
                // check.
                if (settings.EnforceShowOnImportFinished)
                {
                    if (creator.Treatment != null)
                    {
                        SetTreatment(creator.Treatment, true);
                    }
                }
            };

            creator.Run();
        }

        /// <summary>
        /// Treats null and empty as equal; otherwise it compares ordinally and case-sensitively.
        /// For example, (null, "") returns true and ("a", "A") returns false.
        /// </summary>
        private static bool StringEqualsIgnoreEmpty(string s1,
        string s2)
        {
            if (ReferenceEquals(s1,
            s2))
                return true;
            if (((string.IsNullOrEmpty(s1)) && (string.IsNullOrEmpty(s2))))
                return true;
            return string.Equals(s1,
            s2);
        }
        /// <summary>
        /// Takes a lab id hint from the project's folder path, lets the user pick a lab in a
        /// dialog, and returns that lab. It returns null when the dialog is cancelled.
        /// </summary>
        private Laboratory GetLabForImportedTreatment(DentalProjectImportInfos dpLoader)
        {
            var dentalProjectFile = dpLoader.DentalProjectUri;

            FileInfo fi = new FileInfo(dentalProjectFile);
            // The id comes from the second-to-last segment of the file's folder. For example, with
            // a DirectoryName of C:\data\17\case1, the split gives [C:, data, 17, case1], so the
            // length is 4 and index 2 yields 17.
            string[] folderStructure = fi.DirectoryName.Split(Path.DirectorySeparatorChar);
            int folderIndex = folderStructure.Length;

            int defaultLabId = -1;

            // At least three segments are required. A missing or non-numeric segment leaves -1.
            if (folderIndex >= 3)
            {
                string defaultLabIdStr = folderStructure[folderIndex - 2];
                bool useDefaultLab = int.TryParse(defaultLabIdStr, out defaultLabId);
                if (!useDefaultLab)
                {
                    defaultLabId = -1;
                }
            }

            var dataStoragePath = Config.ApplicationSettings.DataStoragePath;
            // Tells the dialog whether the file already lies under the application's data storage
            // folder.
            bool dplAlreadyExists = IsPathRelativeTo(dentalProjectFile, dataStoragePath);

            var importWindow = new ImportWindow(_model, defaultLabId, dplAlreadyExists);
            var importDialogResult = importWindow.ShowDialog();
            // ShowDialog returns a nullable bool, and null counts as cancelled.
            if (!importDialogResult.GetValueOrDefault(false))
            {
                // canceled
                return null;
            }

            // Handling as local marks the import infos accordingly and files the treatment under
            // the default laboratory, not the chosen lab.
            if (importWindow.HandleAsLocal)
            {
                dpLoader.IsProjectImportedFromCadDataAndShallBeHandledAsLocallyCreated = true;
                return _model.DefaultLaboratory;
            }
            else
            {
                return importWindow.CurrentLab;
            }
        }
        /// <summary>
        /// Works on a copy because MakePathRelativeTo rewrites its argument by ref. Only the bool
        /// result is used.
        /// </summary>
        private static bool IsPathRelativeTo(string path2Check, string path2CheckAgainst)
        {
            string s = path2Check;
            return ConfigBase.MakePathRelativeTo(ref s, path2CheckAgainst);
        }

        /// <summary>
        /// Callback for the loader: returns the stored treatment matching date, tray and lab id, or
        /// null when there is none.
        /// </summary>
        private Treatment GetTreatmentByOptions(DateTime creationDate, PracticeIdentifier prId, long trayNo)
        {
            long id = -1;
            if (DentalDB.DataAccess.DAOFactory.TreatmentDAO.TreatmentExists(creationDate, trayNo, prId.LaboratoryId, ref id))
                return DentalDB.DataAccess.DAOFactory.TreatmentDAO.GetItem(id);

            return null;
        }

        /// <summary>
        /// The saver's message is shown only on failure. The caller uses the result to stop the
        /// import.
        /// </summary>
        private bool SaveImportedTreatment(TreatmentSaver ts, Treatment treatment2Save)
        {
            string message = "";
            bool saveSuccessed = ts.Save(treatment2Save, out message);

            if (!saveSuccessed)
                SolverenMessageBox.Show(message);
            return saveSuccessed;
        }
        #endregion
        /// <summary>
        /// Errors while closing the load view are ignored, and the field is cleared either way. The
        /// treatment view is then shown and activated again.
        /// </summary>
        public void CloseLoadTreatmentWindow()
        {
            if (_loadTreatmentView != null)
            {
                try
                {
                    _loadTreatmentView.Close();
                }
                catch
                { }
                _loadTreatmentView = null;
            }

            ((Window)_treatmentView).Show();
            ((Window)_treatmentView).Activate();
        }

        /// <summary>
        /// Saves only complete treatment data. The lock is released only after a successful save,
        /// and incomplete data shows the incomplete-data dialog and returns false.
        /// </summary>
        public bool TrySave()
        {
            bool saveSuccessed = true;

            if (CanSaveTreatment())
            {
                saveSuccessed = SaveTreatment(false);
                if (saveSuccessed)
                {
                    ReleaseLock();
                }
            }
            else
            {
                saveSuccessed = false;

                ShowDialogIncompleteTreatmentData();
            }

            return saveSuccessed;
        }

        /// <summary>
        /// The public entry always runs the unsaved-change checks.
        /// </summary>
        public bool SetTreatment(Treatment t)
        {
            return SetTreatment(t, false);
        }

        /// <summary>
        /// Sets the treatment.
        /// </summary>
        /// <param name="t">The t.</param>
        /// <returns><c>true</c>, if successful.</returns>
        private bool SetTreatment(Treatment t, bool skipTreatmentWasChangedCheck)
        {
            // The switch runs in this order: blocking checks, unsaved changes, database lock, flag
            // update, practice data completion, warnings, and finally the assignment. Every early
            // false return leaves the previous treatment current.
            ToothSelectionControl.IDCheck();

            if (!VerifyCanCloseCurrentProjectAsNoDentalshareTasksAreRunning())
            {
                return false;
			}

            if (!skipTreatmentWasChangedCheck)
            {
                // Reopening the current treatment (same instance, or same non-zero id) never
                // switches. With unsaved changes, Save (0) returns TrySave's result, Cancel (2)
                // returns false, and Discard falls through to the final false.
                if ((ReferenceEquals(CurrentTreatment, t)) || (CurrentTreatment.RecordId == t.RecordId && t.RecordId != 0))
                {
                    if (TreatmentHasUnsavedChanges())
                    {
                        int result = AskForSave(new List<string> { "TreatmentDataChanged.SaveChanges",
                            "TreatmentDataChanged.DiscardChanges",
                            "TreatmentDataChanged.Cancel"});
                        switch (result)
                        {
                            case 0: // save work, continue
                                bool saved = TrySave();
                                if (saved)
                                    CanClickLaunchButton = saved;
                                return saved;
                            case 2: // cancel
                                return false;
                            default:
                                // Noting to do
                                break;

                        }
                    }
                    return false;
                }
            }

            ISession session = null;
            ITransaction tx = null;

            { // Try saving treatment, if treatment has unsaved changes
                // Switching to another treatment: Cancel (2) stops, Save (0) needs complete data
                // and a successful save, and Discard (1) goes on without saving.
                if (!skipTreatmentWasChangedCheck && TreatmentHasUnsavedChanges())
                {
                    int result = AskForSave(new List<string> { "TreatmentDataChanged.SaveChanges",
                        "TreatmentDataChanged.DiscardChanges",
                        "TreatmentDataChanged.Cancel"});

                    switch (result)
                    {
                        case 2: // cancel
                            return false;
                        case 0: // save work, continue
                            if (CanSaveTreatment())
                            {
                                if (!SaveTreatment(true))
                                {
                                    // saving failed
                                    return false;
                                }
                                else
                                {
                                    CanClickLaunchButton = true;
                                }
                            }
                            else
                            {
                                ShowDialogIncompleteTreatmentData();

                                return false;
                            }
                            break;
                    }
                }
            }

            // This session is closed in the finally block below, whether or not the lock succeeds.
            session = HibernateUtil.Instance.GetSession();

            if (t != null)
            {
                if (t.IsMultiDieTreatment)
                { // MultiDie
                    // Tooth ids are parsed as integers and must fit the die plate the view
                    // reports.
                    if (!_treatmentView.IsToothIdsFitsMultidie((from tooth in t.ToothList select int.Parse(tooth.ToothId)).ToList()))
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["MultiDie.DiesDoNotFeetDiePlate"]);

                        return false;
                    }
                }

                //Lock Treatment in Database
                bool lockTreatment = true;
                try
                {
                    tx = session.BeginTransaction();
                    // The current lock holder is read inside the same transaction that writes the
                    // new lock, so the check and the write commit together.
                    string tlock = session.CreateQuery("SELECT t.LockedBy FROM Treatment t WHERE t.RecordId=:recordId").SetInt64("recordId", t.RecordId).UniqueResult<string>();
                    // Only a lock held under a different lock name asks the user. A lock with this
                    // lock name, or no lock, is taken without a prompt.
                    if (Treatment.IsLocked(tlock) && (GetLockName(tlock) != LockName))
                    {
                        // Treatment locked by other user
                        //Ask to override the lock
                        string message = ConfigBase.Translation["DentalDB.Messages.TreatmentLocked.Message.AnotherUser"];
                        string caption = ConfigBase.Translation["DentalDB.Messages.TreatmentLocked.Caption"];

                        MessageBoxResult result = SolverenMessageBox.Show(string.Format(message, GetLockName(tlock)), caption, MessageBoxButton.YesNo);
                        if (result == MessageBoxResult.No)
                            lockTreatment = false;
                    }
                    if (lockTreatment)
                    {
                        // The lock is written with a direct SQL update of lockedby only, so no
                        // other column of the row changes.
                        session.CreateSQLQuery("Update Treatment set lockedby=:lockedBy where treatment_id=:id")
                                .SetString("lockedBy", LockId)
                                .SetInt64("id", t.RecordId)
                                .ExecuteUpdate();
                    }

                    tx.Commit();
                    // The order holds the lock just written, so saving it keeps the lock.
                    t.LockedBy = lockTreatment ? LockId : tlock;

                }
                catch (Exception ex)
                {
                    // On a database failure the transaction is rolled back and the error reported.
                    // lockTreatment stays true, so the switch goes on.
                    if (tx != null)
                    {
                        tx.Rollback();
                    }
                    ErrorReporting.HandleException(ex);
                }
                finally
                {
                    HibernateUtil.Instance.CloseSession();
                }

                // Declining to take over another user's lock cancels the switch.
                if (!lockTreatment)
                    return false;
            }

            // Release lock for old treatment; reopening the same job keeps the lock just taken.
            if (CurrentTreatment == null || CurrentTreatment.RecordId != t.RecordId)
                ReleaseLock();

            bool needsTreatmentSaveUpdate = false;

            // Only stored records (non-zero id) lose the unread mark.
            if (t.IsUnread && t.RecordId != 0)
            {
                t.IsUnread = false;
                needsTreatmentSaveUpdate = true;
            }

            bool showCompletenessWarning = false;
            // The completeness warning is one-shot. It is remembered locally for the message below
            // and cleared on the treatment so it is not shown again.
            if (t.ShowCompletenessWarning)
            {
                showCompletenessWarning = true;
                t.ShowCompletenessWarning = false;
                needsTreatmentSaveUpdate = true;
            }

            if (needsTreatmentSaveUpdate)
            {
                try
                {
                    session = HibernateUtil.Instance.GetSession();
                    var dbtx = session.BeginTransaction();

                    // Writes only t.Flags to the row, so other unsaved edits to t are not stored
                    // here. A failure is only traced and does not stop the switch.
                    var quickUpdateQuery = session.CreateSQLQuery("UPDATE Treatment set flags=:flags WHERE treatment_id=:id");
                    quickUpdateQuery
                        .SetInt64("flags", t.Flags)
                        .SetInt64("id", t.RecordId)
                        .ExecuteUpdate();
                    dbtx.Commit();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Error update treatment flag {0} - {1}: \r\n{2}", t.RecordId, t.Flags, DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)));
                }
                finally
                {
                    HibernateUtil.Instance.CloseSession();
                }
            }

            // The practice and its lab are added to the model lists if absent, so the edit dialog
            // works on list entries. IsDataCompletionRequired is cleared and stored before the
            // dialog opens, so the dialog's outcome does not bring the request back.
            if (t.Practice.IsDataCompletionRequired)
            {
                int labIndex = _model.LabList.IndexOf(t.Practice.Laboratory);
                if (labIndex < 0)
                {
                    _model.LabList.Add(t.Practice.Laboratory);
                    labIndex = _model.LabList.IndexOf(t.Practice.Laboratory);
                }
                var lab = _model.LabList[labIndex];
                int practiceIndex = lab.PracticeList.IndexOf(t.Practice);
                if (practiceIndex < 0)
                {
                    lab.PracticeList.Add(t.Practice);
                    practiceIndex = lab.PracticeList.IndexOf(t.Practice);
                }
                lab.PracticeList[practiceIndex].IsDataCompletionRequired = false;

                t.Practice.IsDataCompletionRequired = false;
                DAOFactory.PracticeDAO.Update(t.Practice);

                PracticeController pControler = new PracticeController(lab, _model);
                EditPractice dialogFormEditPractice = new EditPractice(t.Practice.Laboratory, lab.PracticeList[practiceIndex], pControler, "ScanImportCommon.CompleteNewClientData");
                dialogFormEditPractice.Owner = Application.Current.MainWindow;
                dialogFormEditPractice.Owner.Activate();
                dialogFormEditPractice.ShowDialog();
            }


            string pluginId = t.ImportedPluginId;
            if (!string.IsNullOrEmpty(pluginId))
            {
                // A plugin can switch the warning off. For example, a true flag combined with a
                // disabled plugin becomes false.
                showCompletenessWarning &= (!Config.ApplicationSettings.IsCompletenessWarningDisabled(pluginId));
            }
            if (showCompletenessWarning)
            {
                SolverenMessageBox.Show(Application.Current.MainWindow, ConfigBase.Translation["ValidateProjectBeforeConstructWarning"],
                                   ConfigBase.Translation["Warning"], MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // The enforced antagonist warning applies only to treatments already saved whose
            // antagonist type would change on save.
            if (t != null && Config.ApplicationSettings.IsIntraoralScannerAntagonistTypeEnforced && t.TreatmentSaved && AntaNeedToBeChangedOnSave(t))
            {
                SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("DentalDB.IOMode.EnforcedAntagonistTypeEnabledWarning", Config.ApplicationSettings.EnforcedIntraoralScannerAntagonistTypeTranslation),
                    "", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Assigned only after every check that can return false has passed.
            CurrentTreatment = t;

            if (t.IsReadOnly)
            {
                SolverenNotification.Show("DentalDB.ReadOnlyProject", "DentalDB.ReadOnlyProject.Title", MessageBoxImage.Information, true);
            }

            // With auto-update on, a treatment that has its own configuration runs the callback
            // only on mismatch. A treatment without one goes straight to the callback with the
            // current configuration. With auto-update off, the configuration is only validated.
            if (Config.ApplicationSettings.AutoUpdateOutdatedMaterialConfiguration)
            {
                if (CurrentTreatment.WorkParamsInfo != null)
                {
                    TreatmentWorkParamsDBValidator.CheckWorkParamsDBAndExecuteIfMismatch(CurrentTreatment, AskAndUpdateWorkParamsIfRequiredCore);
                }
                else
                {
                    AskAndUpdateWorkParamsIfRequiredCore(CurrentTreatment, CurrentWorkParamsInfo);
                }
            }
            else
            {
                TreatmentWorkParamsDBValidator.ValidateWorkParamsDB(CurrentTreatment);
            }


            // Every successful switch enables the launch button.
            CanClickLaunchButton = true;
            return true;
        }
    }
}
