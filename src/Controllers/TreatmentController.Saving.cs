/*
 * Saves the treatment being edited and records what follows from that save. The parameterless
 * SaveTreatment first runs user prompts and checks on the working copy: DentalShare edits, the
 * enforced antagonist type, MushBite jaw rules, optional antagonist auto-completion and
 * full-denture notices. Any of these can end the save. It then picks a file saver and hands off to
 * the overload. The overload writes the record, a preview image, custom definitions and field
 * history. For a new scan import it copies the scanner files into the new project folder and
 * clears the converter fields. The MRU helpers keep a history manager per custom info field, and
 * the history provider methods read them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using DentalConfig;
using DentalConfig.Utils;
using DentalConfig.FileFilters;

using DentalDB.DentalObjects.Controllers;
using DentalDB.ToothWorkSelection.Controllers;
using WPFToothSelectionControlv2;
using DentalDB.Base.WorkParameters.Model; 
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.Base.WorkParameters.Model.Treatment;
using DentalDB.Views.Interfaces;
using DentalDB.Views;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.TreatmentParameters;
using DentalDB.DataAccess.Model;
using DentalDB.Import.Common;
using DentalDB.Import.iTero;
using DentalDB.Import.iTero.Model; 
using DentalDB.ThreeM;
using DentalGUIHelper;
using DentalDB.Trios;
using DentalDB.E4D;
using DentalDB.Utils;
using DentalDB.Utils.Duplicate;
using DentalDB.ImportDP;

namespace DentalDB.Controllers
{
    public partial class TreatmentController : AbstractController, IToothWorkSelectionController, ITreatmentPresenter, IJobCustomInfoFieldHistoryProvider, IFilterCustomFunctionHandlerFactory
    {

    private bool SaveTreatment(bool setLock)
    {
      bool result = false;

      // This is true only for a stored record that has a project GUID, unsaved changes and the
      // DentalShare import flag. The && binds before ?:, so if any of these fails the result is
      // false.
      bool modifiedByRecipient = _workingCopy.RecordId != 0 && (_workingCopy.ProjectGUID.HasValue && TreatmentHasUnsavedChanges()) ? _workingCopy.IsImportedFromDentalShare : false;
      if (modifiedByRecipient)
      {
        int proceed = DentalConfig.MultiMessageBox.Show("Dentalshare.ProjectUpdatedByRecipient", "Dentalshare.ProjectUpdatedByRecipient.Proceed", "Dentalshare.ProjectUpdatedByRecipient.Undo", "Dentalshare.ProjectUpdatedByRecipient.Cancel");
        // Result 1 reloads the current treatment through SetTreatment and reports success without
        // saving anything. Result 2 aborts. Any other result continues with the save.
        switch (proceed)
        {
          case 1:
            SetTreatment(_currentTreatment, true);
            return true;
          case 2: // Cancel
            return false;
        }
      }
      ToothSelectionControl.IDCheck();

      DBTreatmentSaver ts = new DBTreatmentSaver();
      FileTreatmentSaver fts = null;

      ValuedTextualTreatmentParameter antagonistParamSave = null;
      
      // the filter might not be hooked yet, so we need to catch the case here and init the filter
      if (!IsCADDataFileFilterInitialized)
      {
          InitCADDataCopyFilter();
      }

      #region antagonist handling

      // When the enforced antagonist type has to be applied, result 0 writes the enforced type
      // into the antagonist parameter if it exists. Result 1 keeps the current value. Any other
      // result cancels the save.
      if (AntaNeedToBeChangedOnSave(_workingCopy))
      {
        string antagonistForRename = Config.ApplicationSettings.EnforcedIntraoralScannerAntagonistTypeTranslation;
        string msgNotEmpty = DentalConfig.ConfigBase.Translation.StringFormat("DentalDB.IOMode.EnforcedAntagonistTypeOptionEnabledQuestion", antagonistForRename);
        int msgNotEmptyResult = DentalConfig.MultiMessageBox.Show(msgNotEmpty, "DentalDB.IOMode.EnforcedAntagonistTypeOptionEnabled_Yes", "DentalDB.IOMode.EnforcedAntagonistTypeOptionEnabled_No", "DentalDB.IOMode.EnforcedAntagonistTypeOptionEnabled_Cancel");
        switch (msgNotEmptyResult)
        {
          case 0:
            // update antagonist manually
            // check if antagonist parameter set
            antagonistParamSave = _workingCopy.GetTreatmentParam(Controllers.TreatmentController.ANTAGONIST_MARKER);
            if(antagonistParamSave != null)
            {
              antagonistParamSave.ValueString = Config.ApplicationSettings.EnforcedIntraoralScannerAntagonistType;
            }
            break;            
          case 1:
            break;
          default: //  case 2:
            // cancel saving
            return false;
        }
      }

      // The parameter is looked up again here on every path, so the code below sees it even when
      // the prompt above was not shown.
      antagonistParamSave = _workingCopy.TreatmentParameterList.FirstOrDefault(b => b.ParameterString == ANTAGONIST_MARKER);      
      // check for every job with antagonst 2 denture jaws
      if (antagonistParamSave != null && Config.ApplicationSettings.MakeScanModeValidationOnTeeth 
          && antagonistParamSave.ValueString == "MushBite" 
          && _workingCopy.WorkInBothJaw())
      {
        // Quadrants 1 and 2 count as the upper jaw and 3 and 4 as the lower. A tooth fails the
        // check when it has no PreparationType or one other than Healthy or Antagonist. Saving is
        // blocked only when both jaws have such a tooth: a crown on 14 with a crown on 36 is
        // rejected, but a crown on 14 with 36 Healthy passes.
        var allowedPrepTypes = new List<string>() { "Healthy", "Antagonist" };
        // if both lists of preptypes are filled the msgbox
        var upperFallaciousTeeth = _workingCopy.ToothList.Where(t => (t.ToothId.StartsWith("1") || t.ToothId.StartsWith("2")) && (t.GetTextualParameter("PreparationType") == null || !allowedPrepTypes.Contains(t.GetTextualParameter("PreparationType").ValueString)) );
        var lowerFallaciousTeeth = _workingCopy.ToothList.Where(t => (t.ToothId.StartsWith("3") || t.ToothId.StartsWith("4")) && (t.GetTextualParameter("PreparationType") == null || !allowedPrepTypes.Contains(t.GetTextualParameter("PreparationType").ValueString)) );
        if (upperFallaciousTeeth.Count() > 0 && lowerFallaciousTeeth.Count() > 0)
        {
          SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["MushBiteOneJawAntaOrHealthyRequired"], DentalConfig.ConfigBase.Translation["InvalidJobData"],
                          MessageBoxButton.OK, MessageBoxImage.Hand);
          return false; 
        }
      }
        #endregion

      // The result also decides, further down, whether the stored WorkParams SHA and signature are
      // cleared.
      bool changesFound = AnyToothWorkChanges(); // check for tooth changes before grabbing treatment from view - GrabTreatmentOnView influences it

      if (!GrabTreatmentFromView())
      {
        return false;
      }
      else
      {
        if (! _workingCopy.IsMultiDieTreatment)
        {
          // Auto-completion is offered only for a new, non-multi-die treatment whose work lies in
          // one jaw, and only when the setting asks for it.
          if (_workingCopy.RecordId == 0 && Config.ApplicationSettings.AskForAutoCompletitionAntagonist && (!_workingCopy.WorkInBothJaw()))
          {
            List<TextualTreatmentParameterValue> items = new List<TextualTreatmentParameterValue>();
            string selectedAntagonist = null;
            int autoCompleteResult = 0;
            // With an enforced type, the antagonist is fixed in advance and a plain three-button
            // box is shown. Otherwise the user picks from the antagonist parameter's values, with
            // index 0 preselected.
            if (Config.ApplicationSettings.IsIntraoralScannerAntagonistTypeEnforced)
            {
              selectedAntagonist = Config.ApplicationSettings.EnforcedIntraoralScannerAntagonistType;
              autoCompleteResult = DentalConfig.MultiMessageBox.Show("AutoCompletitionAntagonist.Intraoral",
                  "AutoCompletitionAntagonist.BothJaws",
                  "AutoCompletitionAntagonist.SingleJaw",
                  "AutoCompletitionAntagonist.Cancel");
              
            }
            else
            {
              items = antagonistParamSave.ParameterList.ToList();
              var msg = new MultiMessageBoxOptionsSettings<TextualTreatmentParameterValue>("AntagonistType.Parameter", (DataTemplate)Application.Current.FindResource("AntaAutoCompleteValueTemplate"), items, new List<int> { 0 });
              MultiMessageBoxWithOptionsResult<TextualTreatmentParameterValue> answer = MultiMessageBoxWithOptions.Show("AutoCompletitionAntagonist", msg,
                  "AutoCompletitionAntagonist.BothJaws",
                  "AutoCompletitionAntagonist.SingleJaw",
                  "AutoCompletitionAntagonist.Cancel");
              autoCompleteResult = answer.Result;
              // The chosen option is read only for result 0, because the other results add no
              // teeth.
              selectedAntagonist = (autoCompleteResult == 0) ? answer.SelectedOption.ShortName : null;
            }

            switch (autoCompleteResult)
            {
              case 0:
                // The loop walks a copy because AddToothWork changes _workingCopy.ToothList while
                // the loop is running.
                List<ToothWork> toothList = new List<ToothWork>(_workingCopy.ToothList);
                foreach (ToothWork t in toothList)
                {
                  string originalToothId = t.ToothId;
                  // The first two characters of the tooth id are read as quadrant and position.
                  char quadrant = originalToothId[0];
                  char toothPosition = originalToothId[1];
                  string toothIdAntagonist = "";
                  // The opposing tooth is in the mirrored quadrant at the same position: 1↔4 and
                  // 2↔3. So 14 becomes 44 and 26 becomes 36. A quadrant outside 1 to 4 leaves the
                  // id empty.
                  switch (quadrant)
                  {
                    case '1':
                      toothIdAntagonist = "4" + toothPosition;
                      break;
                    case '2':
                      toothIdAntagonist = "3" + toothPosition;
                      break;
                    case '3':
                      toothIdAntagonist = "2" + toothPosition;
                      break;
                    case '4':
                      toothIdAntagonist = "1" + toothPosition;
                      break;
                  }
                  // If the Antagonist work type or its Healthy definition is missing, a message is
                  // shown and the save stops at this tooth.
                  WorkType wt = CurrentWorkParamsDAOFactory.WorkTypeDAO.GetItem("Antagonist");
                  if (wt == null)
                  {
                    DentalConfig.SolverenMessageBox.Show("antagonist wt not found");
                    return false;
                  }
                  WorkDefinition wd = wt.GetWorkDefinition("Healthy");
                  if (wd == null)
                  {
                    DentalConfig.SolverenMessageBox.Show("antagonist wd not found");
                    return false;
                  }
                  ToothWork newToothWork = CreateToothWorkFromWorkDefinition(toothIdAntagonist, wd, _treatmentView.Practice);
                  _workingCopy.AddToothWork(newToothWork);

                  // Each pass sets the antagonist parameter to the same selected short name. With
                  // the enforced-type box this is the enforced type, whatever the result.
                  ValuedTextualTreatmentParameter ap = _workingCopy.TreatmentParameterList.FirstOrDefault(b => b.ParameterString == ANTAGONIST_MARKER);
                  if (ap != null)
                  {
                    ap.Value = new TextualTreatmentParameterValue { Parameter = ap.Parameter, ShortName = selectedAntagonist };
                  }
                }
                // The view is read again after the antagonist teeth are added, before the save
                // continues.
                GrabTreatmentFromView();
                break;
              case 1:
                // We don't need to do anything here
                break;
              default:
                //  case 2:
                return false;
            }
          }
        }

        #region FD notifies user some settings are not configurable in C2D 
        if (Config.ApplicationSettings.FullDentureShowSingleJawDenturesNotSupportedNotification &&
            _workingCopy != null && _workingCopy.ToothList != null)
        {
          // These checks only show notices and never stop the save.
          var prostheticToothList = _workingCopy.ToothList.Where(x => x.WorkTypeString == "ProstheticTooth");

          bool anyProstheticToothIsUpper = prostheticToothList.Any(x => x.ToothId.StartsWith("1") || x.ToothId.StartsWith("2"));
          bool anyProstheticToothIsLower = prostheticToothList.Any(x => x.ToothId.StartsWith("3") || x.ToothId.StartsWith("4"));

          // Mixed jobs like upper FD and lower MD are not allowed by C2D and will trigger this notification, independently of the background job
          bool singleProsteticJawDentureIsOk = (anyProstheticToothIsLower == anyProstheticToothIsUpper);

          // This is true when at least one prosthetic tooth exists and the tooth list also holds a
          // tooth of another work type.
          bool hasProstheticAndOtherTeeth = (anyProstheticToothIsLower || anyProstheticToothIsUpper) && _workingCopy.ToothList.Except(prostheticToothList).Any();

          // The flag above is false only when prosthetic teeth sit in one jaw alone; jobs without
          // prosthetic teeth or with them in both jaws get no single-jaw notice.
          if (!singleProsteticJawDentureIsOk && hasProstheticAndOtherTeeth)
          {
            DentalGUIHelper.SolverenNotification.Show("DentalDB.FullDenture.SingleAndMixedDentureNotSupported", "Warning.Title", MessageBoxImage.Warning, true);
          }
          else if (!singleProsteticJawDentureIsOk)
          {
            DentalGUIHelper.SolverenNotification.Show("DentalDB.FullDenture.SingleJawDentureNotSupported", "Warning.Title", MessageBoxImage.Warning, true);
          }
          else if (hasProstheticAndOtherTeeth)
          {
            DentalGUIHelper.SolverenNotification.Show("DentalDB.FullDenture.MixedDentureNotSupported", "Warning.Title", MessageBoxImage.Warning, true);
          }
        }
        #endregion

        // A stored, non-imported treatment whose practice changed gets a file saver that also
        // knows the old storage path, the old name and the duplicate filter groups, but only once
        // the CAD data filter is initialized. Every other case uses a plain saver.
        if (_workingCopy.RecordId != 0 && !_workingCopy.IsImported && !_currentTreatment.Practice.Equals(OldPractice) &&
          IsCADDataFileFilterInitialized
        )
        {
          fts = new FileTreatmentSaver(ts, OldStorageTreatmentPath, OldStorageTreamentName, _duplicateFilterGroups);
        }
        else
        {
          fts = new FileTreatmentSaver(ts);
        }
        
        if (!String.IsNullOrEmpty(_currentTreatment.WorkParamsSHARaw) || !String.IsNullOrEmpty(_currentTreatment.WorkParamsSignatureRaw))
        {
          // reset the WorkParams SHA and signature of a stored treatment whose tooth work changed
          if (_currentTreatment.RecordId != 0 && changesFound)
          {
            _currentTreatment.WorkParamsSHA = null;
            _currentTreatment.WorkParamsSignature = null;
          }
        }

        // If the overload fails, this method returns false without reassigning CurrentTreatment or
        // running the WorkParams validation.
        if (!SaveTreatment(_currentTreatment, setLock, fts))
        {
          return false;
        }

        // Assigning through the property, not the field, comes before ValidateWorkParamsDB, which
        // receives the property value.
        CurrentTreatment = _currentTreatment;
        TreatmentWorkParamsDBValidator.ValidateWorkParamsDB(CurrentTreatment);
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Writes the treatment through the given saver, then updates the view, the history and the
    /// file copies for a new scan import. It returns false only when ts.Save fails, and then it
    /// shows the saver's message and skips every later step.
    /// </summary>
    protected bool SaveTreatment(Treatment treatment, bool setLock, TreatmentSaver ts)
    {
      // The lock id is set only on a new record, so resaving an existing one leaves its LockedBy
      // unchanged.
      if (setLock && treatment.RecordId == 0)
      {
        treatment.LockedBy = LockId;
      }

      // A missing GUID and the empty Guid are both treated as no project GUID, and a fresh one is
      // assigned.
      if (treatment.ProjectGUID == null || treatment.ProjectGUID == new Guid())
      {
        treatment.ProjectGUID = Guid.NewGuid();
      }

      ErrorReporting.AddSessionEvent(String.Format("Saving treatment {0}", CurrentTreatment.TraceId));

      // These flags are taken before ts.Save, so they reflect whether the treatment was new when
      // the save began. Each one also needs its converter field to be set.
      bool isNewITeroProject = treatment.RecordId == 0 && iTeroProject != null;
      bool isNew3MProject = treatment.RecordId == 0 && threeMProjectConverter != null;
      bool isNewTriosProject = treatment.RecordId == 0 && _triosProjectConverter != null;
      bool isNewE4dProject = treatment.RecordId == 0 && _e4dProjectConverter != null;

      string errmsg = "";

      // errmsg is reused later as the output of the E4D and Trios copy calls.
      bool saveResult = ts.Save(treatment, out errmsg);

      if (!saveResult)
      {
        SolverenMessageBox.Show(errmsg, "",
          MessageBoxButton.OK, MessageBoxImage.Error);

        return false;
      }

      _treatmentView.TrayNo = treatment.TrayNo;
      treatment.TreatmentSaved = true;
      

      if (ts.Writes2FileSystem)
      {
        // Create/Save a preview image to the DS project directory. Name contains a postfix at the end
        string projectPreviewFileName = treatment.GetProjectFullName();
        // For a project name like D:\S\P\Job.dentalProject, the preview path becomes D:\S\P\Job
        // followed by the configured postfix. No extension is added here.
        projectPreviewFileName = Path.Combine(Path.GetDirectoryName(projectPreviewFileName), Path.GetFileNameWithoutExtension(projectPreviewFileName) + Config.ApplicationSettings.TreatmentPreviewPostfix);
        _treatmentView.SaveToothArcToFile(projectPreviewFileName);
      }

      SaveCustomDefinitions();

      SaveJobCustomInfoFieldHistory();

      // After a successful save, every tooth counts as existing work.
      foreach (var tooth in treatment.ToothList)
      {
        tooth.IsOldWork = true;
      }

      ClearModificationsLists();

      // Must happen AFTER the treatment has been saved. Otherwise the path does not match.
      if (ts.Writes2FileSystem)
      {
        // At most one import branch runs, checked in the order 3M, E4D, Trios, iTero. The target
        // is always StorageName.dentalProject under DataStoragePath and StoragePath.
        if (isNew3MProject)
        {
          string workingDirectory = Config.ApplicationSettings.DataStoragePath;
          string workingFileName = treatment.StorageName();

          string errors = "";
          List<string> copyWarnings = new List<string>();
          // Copy 3m files to dentalProject
          string projectPath = workingDirectory + "\\" + treatment.StoragePath() + "\\" + treatment.StorageName() + ".dentalProject";
          threeMProjectConverter.CopyThreeMProjectFilesToDentalProject(projectPath, ref errors, ref copyWarnings);

          // Errors from the 3M copy are shown as they are, and the warnings list is not displayed.
          if (!String.IsNullOrEmpty(errors))
          {
            SolverenMessageBox.Show(errors);
          }

        }
        else if (isNewE4dProject)
        {
          string workingDirectory = Config.ApplicationSettings.DataStoragePath;
          string workingFileName = treatment.StorageName();

          string projectPath = workingDirectory + "\\" + treatment.StoragePath() + "\\" + treatment.StorageName() + ".dentalProject";

          List<string> copyErrors = new List<string>();

          // errmsg is used as a translation key. A failure with no reason falls back to the
          // unknown-reason key, and a success that still sets errmsg is shown as a warning.
          if(!_e4dProjectConverter.CopyE4DProjectFilesToDentalProject(projectPath, ref errmsg, ref copyErrors))
          {
            string errorreason = errmsg;
            if(String.IsNullOrEmpty(errmsg))
            {
              errorreason = "ScanImport04.DataImportFailed.UnknownReason";
            }

            errorreason = DentalConfig.ConfigBase.Translation[errorreason];
            string msg = DentalConfig.ConfigBase.Translation.StringFormat("ScanImport04.DataImportFailed", errorreason);
            SolverenMessageBox.Show(msg, 
              DentalConfig.ConfigBase.Translation["ScanImport04.DataStorageError"], MessageBoxButton.OK, MessageBoxImage.Error);
          }
          else if (!String.IsNullOrEmpty(errmsg))
          {
            string warning = DentalConfig.ConfigBase.Translation.StringFormat("ScanImport04.DataImportedWithWarnings", DentalConfig.ConfigBase.Translation[errmsg]);
            SolverenMessageBox.Show(warning,
              DentalConfig.ConfigBase.Translation["ScanImport04.DataStorageWarning"], 
              MessageBoxButton.OK, MessageBoxImage.Warning);
          }

          // CleanUp runs whether the E4D copy succeeded or failed.
          _e4dProjectConverter.CleanUp();
        }
        else if (isNewTriosProject)
        {
          string workingDirectory = Config.ApplicationSettings.DataStoragePath;
          string workingFileName = treatment.StorageName();

          // Copy files to dentalProject
          string projectPath = workingDirectory + "\\" + treatment.StoragePath() + "\\" + treatment.StorageName() + ".dentalProject";
          List<string> filewarnings = new List<string>();
          // The Trios copy's errmsg and warnings are not shown here.
          _triosProjectConverter.CopyTriosProjectFilesToDentalProject(projectPath, ref errmsg, ref filewarnings);

          _triosProjectConverter.CleanUp();
        }
        else if (isNewITeroProject)
        {

          // The iTero source folder appears only in the error message. The files go to the project
          // under the data storage path.
          string workingDirectory = this.iTeroProject.ProjectPath;
          string workingDirectoryItero = Config.ApplicationSettings.DataStoragePath + "\\" + treatment.StoragePath();
          string workingFileName = treatment.StorageName();

          // Copy files to dentalProject
          string projectPath = System.IO.Path.Combine(workingDirectoryItero, String.Format("{0}.dentalProject", workingFileName));

          string errors = "";
          List<string> copyErrors = new List<string>();
          List<string> copyWarnings = new List<string>();
          bool successfullyCopied = this.iTeroConverter.CopyProjectFiles(projectPath, ref errors, ref copyErrors, ref copyWarnings);
          if (!successfullyCopied)
          {
            SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation.StringFormat("ScanImport01.ProjectFilesCopyingError", workingDirectory, workingDirectoryItero, errors), DentalConfig.ConfigBase.Translation["Error"],
              MessageBoxButton.OK, MessageBoxImage.Error);
          }
          else
          {
            // Warnings list referenced files that were not found, and errors are reported in a
            // separate box.
            if (copyWarnings != null && copyWarnings.Count > 0)
            {
              SolverenMessageBox.Show("Following files referenced in iTero project could not be found:" + Environment.NewLine + String.Join(Environment.NewLine, copyWarnings));
            }
            if (!String.IsNullOrEmpty(errors))
            {
              SolverenMessageBox.Show("Following errors are occurred while copying referenced files from iTero project:" + Environment.NewLine + errors);
            }
          }
        }
      }
      // The import state is cleared after every successful save, whether or not files were
      // written. A failed save returns before this point and keeps it.
      this.iTeroProject = null;
      this.iTeroConverter = null;
      this.threeMProjectConverter = null;
      this._triosProjectConverter = null;
      this._e4dProjectConverter = null;
      return true;
    }

    /// <summary>
    /// For each custom info field that keeps history and has a non-empty value, the value is added
    /// to that field's manager, which is then saved. Fields with no registered manager are skipped.
    /// </summary>
    private void SaveJobCustomInfoFieldHistory()
    {
      IList<ValuedJobCustomInfoField> valuedCustomInfoList = this._currentTreatment.CustomInfoFieldList;
      if (valuedCustomInfoList != null)
      {
        var fieldsWithHistory = valuedCustomInfoList.Where(f => f.Field != null && f.Field.KeepHistory && !String.IsNullOrEmpty(f.Value));
        foreach (ValuedJobCustomInfoField vjcif in fieldsWithHistory)
        {
          HistoryManager hm = this.GetHistoryManager(CurrentWorkParamsInfo, vjcif.Field);
          if (hm != null)
          {
            hm.Add(vjcif.Value);
            hm.Save();
          }
        }
      }
    }

    #region IJobCustomInfoFieldHistoryProvider Members

    public IEnumerable<string> GetHistory(Base.WorkParameters.Model.Treatment.JobCustomInfoField jcif)
    {
      // A null field throws. A field with no registered manager gives an empty list instead of
      // null.
      if (jcif == null) throw new ArgumentNullException();
      HistoryManager hm = this.GetHistoryManager(CurrentWorkParamsInfo, jcif);
      if (hm == null)
      {
        return new List<string>();
      }
      return hm.HistoryEntries;
    }

    public string GetLastUsedValue(Base.WorkParameters.Model.Treatment.JobCustomInfoField jcif)
    {
      // Returns the first history entry, or null when the history is empty.
      return this.GetHistory(jcif).FirstOrDefault();
    }

    #endregion

    #region MRU
    /// <summary>
    /// With HistoryId WP1 and short name Shade, the key is
    /// Software\DentalCAD\DentalDB\MRU\WorkParams\WP1\Shade. This key is shared by registration and
    /// lookup.
    /// </summary>
    private string BuildJobCustomInfoFieldHistoryName(WorkParamsInfo wpInfo, JobCustomInfoField jcif)
    {
      string wpInfoHistoryPart = wpInfo.HistoryId;
      return string.Format(@"Software\DentalCAD\DentalDB\MRU\WorkParams\{0}\{1}", wpInfoHistoryPart, jcif.ShortName);
    }

    private void UpdateHistoryManager(WorkParamsInfo wpInfo, IEnumerable<ValuedJobCustomInfoField> fields)
    {
      // The list is cleared before the null check, so a null work params info or field list leaves
      // no managers at all.
      this._historyManagerList.Clear();
      if (wpInfo == null || fields == null) return;
      foreach (var field in fields)
      {
        if (field.Field != null && field.Field.KeepHistory)
        {

          string mruCollectionKey = this.BuildJobCustomInfoFieldHistoryName(wpInfo, field.Field);
          // A manager is created for each field that keeps history, sized by that field's
          // HistorySize and stored under the key built above.
          this._historyManagerList.Add(mruCollectionKey, HistoryManager.Create(mruCollectionKey, field.Field.HistorySize));
        }
      }
    }


    private HistoryManager GetHistoryManager(WorkParamsInfo wpInfo, JobCustomInfoField jcif)
    {
      HistoryManager returnHm = null;
      string mruKey = this.BuildJobCustomInfoFieldHistoryName(this.CurrentWorkParamsInfo, jcif);
      // TryGetValue leaves returnHm null when no manager was registered for the key, and callers
      // treat null as no history.
      this._historyManagerList.TryGetValue(mruKey, out returnHm);
      return returnHm;
    }
    #endregion

  }
}
