/*
 * Reacts to treatment view events by comparing each edit with _currentTreatment and writing it
 * into _workingCopy. Changed keys are recorded in _changedValues, _changedTreatmentValues and
 * _changedCustomInfoValues. TreatmentHasUnsavedChanges combines those sets with tooth work and
 * parameter list comparisons, and its result sets CanClickLaunchButton after most edits. Other
 * members fill imported treatments with model defaults, build tooth work tooltips from a filter
 * definition read from the config directory, and forward material parameter lookups to
 * _materialParamCache. Switching the work parameter database rebuilds the parameter and custom
 * info lists of both treatments, detaching view handlers while the view is refilled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

using DentalConfig;
using DentalConfig.FileFilters;
using DentalConfig.Utils;

using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.MaterialParameters;
using DentalDB.DataAccess.Model.Treatment.Parameters;
using DentalDB.DataAccess.Model.Treatment.TreatmentParameters;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Controllers;
using DentalDB.DentalObjects.Utils.Caching;
using DentalDB.Import.Common;
using DentalDB.ToothWorkSelection;
using DentalDB.ToothWorkSelection.Controllers;
using DentalDB.Utils.Filter.WorkTypeParameter;
using DentalDB.Views;
using DentalDB.Views.Interfaces;
using DentalDB.Views.ToolTip;

using log4net;

using solverenScanManager;


using DentalDB.Base.WorkParameters.Model.Treatment;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.Persister.Persisters;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;

namespace DentalDB.Controllers
{
  public partial class TreatmentController : AbstractController, IToothWorkSelectionController, ITreatmentPresenter, IJobCustomInfoFieldHistoryProvider, IFilterCustomFunctionHandlerFactory
  {
      /// <summary>
      /// Handles the Practice, Patient, Technician and Notes properties. For each one, a view value
      /// equal to the stored one removes its key from _changedValues, and a different value stores
      /// it under that key. Other property names only lead to the launch state being recomputed.
      /// </summary>
      private void TreatmentView_PropertyChanged(
      object sender, PropertyChangedEventArgs e)
    {
      // Without a loaded treatment there is nothing to compare against, so the event is ignored.
      if (_currentTreatment == null) return;

      ITreatmentView view = sender as ITreatmentView;

      // The sender must be the treatment view; any other sender shows a message and the event is
      // dropped.
      if (view == null)
      {
        SolverenMessageBox.Show("Something wrong in TreatmentController");
        return;
      }
      // The workflow step is suggested before the RecordId check, so it also runs for a treatment
      // whose RecordId is 0.
      SuggestWorkFlowStep(view);
      // A RecordId of 0 returns here, so no change is tracked and CanClickLaunchButton is not
      // recomputed.
      if (_currentTreatment.RecordId == 0)
      {
        return;
      }

      switch (e.PropertyName)
      {
        case ("Practice"):
          {
            Practice practice = view.Practice;
            // A null stored practice counts every view value as a change, including a null one,
            // which is then stored as a null entry.
            if (_currentTreatment.Practice != null && _currentTreatment.Practice.Equals(practice))
              _changedValues.Remove("Practice");
            else
            {
              _changedValues["Practice"] = practice;
              CanClickLaunchButton = false;
            }

            break;
          }
        case ("Patient"):
          {
            Patient patient = view.Patient;

            if (_currentTreatment.Patient != null && _currentTreatment.Patient.Equals(patient))
              _changedValues.Remove("Patient");
            else
            {
              _changedValues["Patient"] = patient;
              CanClickLaunchButton = false;
            }
            break;
          }
        case ("Technician"):
          {
            Technician technician = view.Technician;

            if (_currentTreatment.Technician != null && _currentTreatment.Technician.Equals(technician))
              _changedValues.Remove("Technician");
            else
            {
              _changedValues["Technician"] = technician;
              // A technician change blocks launching here only when the settings require a
              // technician. The launch state set after the switch still decides the final value.
              if (Config.ApplicationSettings.TechnicianSelectionRequired)
                CanClickLaunchButton = false;
            }

            break;
          }
        case ("Notes"):
          {
            string notes = view.Notes;

            // Unlike custom info fields, a null stored note is not treated as empty, so a view
            // showing "" counts as changed.
            if (_currentTreatment.Notes != null && _currentTreatment.Notes.Equals(notes))
              _changedValues.Remove("Notes");
            else
            {
              _changedValues["Notes"] = notes;
              CanClickLaunchButton = false;
            }
            break;
          }
      }

      // A reverted edit removes its key above, so this can turn launching back on. Unlike the
      // parameter and custom info handlers, CanSaveTreatment is not consulted here.
      CanClickLaunchButton = !TreatmentHasUnsavedChanges();

      return;
    }

    /// <summary>
    /// Marks the field as changed when its new value differs from the value stored in
    /// _currentTreatment, then writes the value into the matching field of _workingCopy. A field
    /// absent from _currentTreatment is not tracked but is still written.
    /// </summary>
    private void _treatmentView_CustomInfoFieldValueChanged(ValuedJobCustomInfoField changedField, string newValue)
    {
      ValuedJobCustomInfoField cf = null;

      cf = _currentTreatment.CustomInfoFieldList.FirstOrDefault(param => param.FieldId.Equals(changedField.FieldId));

      if (cf != null)
      {
        // A stored null value counts as empty, as the view shows it.
        if (!(cf.Value ?? string.Empty).Equals(newValue))
        {
          _changedCustomInfoValues.Add(cf.FieldId);
        }
        else
        {
          _changedCustomInfoValues.Remove(cf.FieldId);
        }
      }

      ValuedJobCustomInfoField changedCustomInfoField = null;
      // SingleOrDefault throws if _workingCopy holds the same FieldId more than once.
      changedCustomInfoField = _workingCopy.CustomInfoFieldList.SingleOrDefault(param => param.FieldId.Equals(changedField.FieldId));
      if (changedCustomInfoField != null)
      {
        changedCustomInfoField.Value = newValue;
      }
      // Launching requires both that nothing is unsaved and that CanSaveTreatment allows saving.
      CanClickLaunchButton = !TreatmentHasUnsavedChanges() && CanSaveTreatment();
        SuggestWorkFlowStep(_treatmentView);
    }

    /// <summary>
    /// Tracks an edit of a textual treatment parameter by its ShortName and writes the new value
    /// into _workingCopy. Duplicates in _currentTreatment are reported, but processing goes on with
    /// the first match.
    /// </summary>
    private void TreatmentView_TreatmentTextualParameterValueChanged(
      ValuedTextualTreatmentParameter changedParam, TextualTreatmentParameterValue newValue)
    {
      ValuedTextualTreatmentParameter parameter = null;
      var count = 0;
      // count is assigned inside the condition and keeps the number of matches in
      // _currentTreatment. The report in the catch below reuses it, so that text shows
      // _currentTreatment's count.
      if ((count = _currentTreatment.TreatmentParameterList.Count(b => b.ParameterString.Equals(changedParam.ParameterString))) > 1)
      {
        ErrorReporting.HandleException(
          new InvalidDataException("treatment contains at least duplicated (" + count + ") param" + changedParam.ParameterString + "; need exohelp"));
      }
      parameter = _currentTreatment.TreatmentParameterList.FirstOrDefault(param => param.ParameterString.Equals(changedParam.ParameterString));
      if (parameter != null)
      {
        // The stored ValueString is compared with the new value's ShortName. A stored parameter
        // whose Value is null is never flagged; its key is removed instead.
        if (parameter.Value != null && !parameter.ValueString.Equals(newValue.ShortName))
          _changedTreatmentValues.Add(parameter.ShortName);
        else
          _changedTreatmentValues.Remove(parameter.ShortName);
      }

      ValuedTextualTreatmentParameter treatmentParameter = null;
      // If _workingCopy holds the parameter twice, SingleOrDefault throws. The catch turns this
      // into a diagnostic report, and treatmentParameter stays null, so the new value is not
      // written.
      try
      {
          treatmentParameter =
              _workingCopy.TreatmentParameterList.SingleOrDefault(param => param.ParameterString.Equals(changedParam.ParameterString));
      }
          catch (Exception ex)
              {

                  // The report holds the exception messages, the parameter name, changedParam's
                  // ValueString rather than newValue, and every parameter of _workingCopy.
                  var sb = new StringBuilder();
                  sb.AppendLine(ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                  sb.AppendLine("treatment var. _workingCopy contains at least duplicated (" + count + ") param " + changedParam.ParameterString + "; need exohelp");
                  sb.AppendFormat("Param name {0}\r\n", changedParam.ParameterString);
                  sb.AppendFormat("Param new value {0}\r\n", changedParam.ValueString);
                 
                  foreach (var p in _workingCopy.TreatmentParameterList)
                  {
                      sb.AppendFormat("Param: {0} - Value: {1}\r\n", p.ParameterString, p.ValueString);
                   }

                // The working copy is saved to a temporary file and read back so its serialized
                // form joins the report. Failures in this step and in the next one are swallowed,
                // so the report is still sent.
                try
                  {
                      var path = Path.GetTempFileName();
                      new DentalProjectPersister(_workingCopy).Save(path);
                      sb.AppendLine(File.ReadAllText(path));
                      File.Delete(path);
                  }
                  catch{}
                  try
                  {
                      var content = File.ReadAllText(Config.ApplicationSettings.WorkParamsDB);
                      sb.AppendLine(content);
                  }
                  catch{}

        ErrorReporting.HandleException(new InvalidDataException(sb.ToString()), false);
              }
 
      // The value is written only when exactly one match was found in _workingCopy.
      if (treatmentParameter != null)
        treatmentParameter.Value = newValue;

      CanClickLaunchButton =  !TreatmentHasUnsavedChanges() && CanSaveTreatment();
        SuggestWorkFlowStep(_treatmentView);
    }

    /// <summary>
    /// Sets the mesial connector of the tooth work with e.ToothId in _workingCopy, then recomputes
    /// the launch state. Unlike the other handlers, it does not consult CanSaveTreatment.
    /// </summary>
    void _treatmentView_ConnectorClicked(ConnectorClickedArgs e)
    {
      ToothWork tw = _workingCopy.GetToothWork(e.ToothId);
      tw.MesialConnector = e.NewValue;
      CanClickLaunchButton = !TreatmentHasUnsavedChanges();
    }



    /// <summary>
    /// Unsaved means any change set is non-empty, any tooth work differs, or IsSameParameters finds
    /// that the working copy's parameter list differs from _currentTreatment's. The last check also
    /// covers parameter differences that are not recorded in _changedTreatmentValues.
    /// </summary>
    internal bool TreatmentHasUnsavedChanges()
    {
      return _changedValues.Count != 0 || _changedTreatmentValues.Count != 0 || _changedCustomInfoValues.Count != 0
        || AnyToothWorkChanges() || !ValuedTextualTreatmentParameter.IsSameParameters(_workingCopy.TreatmentParameterList, _currentTreatment.TreatmentParameterList);
    }

    /// <summary>
    /// Evaluated again against _workingCopy each time it is read.
    /// </summary>
    private bool IsAntaNeedToBeChangedOnSave => AntaNeedToBeChangedOnSave(_workingCopy);

    /// <summary>
    /// True only when enforcement is on, the treatment has the ANTAGONIST_MARKER parameter, and
    /// that parameter's value string differs from the enforced type. A missing parameter gives
    /// false.
    /// </summary>
    private static bool AntaNeedToBeChangedOnSave(Treatment treatment)
    {
      var toChange = false;
      if (Config.ApplicationSettings.IsIntraoralScannerAntagonistTypeEnforced)
      {
        var param = treatment.GetTreatmentParam(ANTAGONIST_MARKER);
        if (param != null)
        {
          toChange = param.ValueString != Config.ApplicationSettings.EnforcedIntraoralScannerAntagonistType;
        }
      }
      return toChange;
    }

    /// <summary>
    /// Returns the result of MultiMessageBox for the given selections unchanged.
    /// </summary>
    public int AskForSave(List<string> selections)
    {
      return MultiMessageBox.Show("TreatmentDataChanged", null, selections);
    }

    /// <summary>
    /// Three steps, from cheapest to most detailed: tooth counts, presence of each ToothId, then a
    /// per-tooth comparison. Example: working teeth 11 and 12 against saved 11 and 21 pass the
    /// count check, and the second step returns true at tooth 12.
    /// </summary>
    private bool AnyToothWorkChanges()
    {
      if (_workingCopy.ToothList.Count != _currentTreatment.ToothList.Count)
        return true;

      bool equal = true;
      foreach (ToothWork tw in _workingCopy.ToothList)
      {
        if (!_currentTreatment.ContainsToothWork(tw.ToothId))
        {
          equal = false;
          break;
        }
      }
      if (!equal)
        return true;

      // The earlier steps ensure that GetToothWork finds a saved tooth for every working tooth
      // here.
      foreach (ToothWork tw in _workingCopy.ToothList)
      {
        if (!tw.IsSameToothWork(_currentTreatment.GetToothWork(tw.ToothId)))
          return true;
      }

      return false;
    }

    /// <summary>
    /// Sets the date to now and fills missing entries from the model. Each model parameter that has
    /// values and is not present yet gets its default, or NO_DEFAULT_VALUE when there is none, and
    /// each missing custom info field is added empty. Existing entries keep their values.
    /// </summary>
    private void CompleteImportedTreatmentData(Treatment treatment)
    {
      treatment.Date = DateTime.Now;

      foreach (TextualTreatmentParameter param in _model.TreatmentParameters)
      {
        // Parameters with an empty value list are never added.
        if (param.ParameterValueList.Count > 0)
        {
          Base.WorkParameters.Model.Treatment.TextualTreatmentParameterValue value = null;
          value = param.DefaultValue == null ? TextualTreatmentParameter.NO_DEFAULT_VALUE : param.DefaultValue;
          if (!treatment.ContainsTreatmentParam(param.ShortName))
          {
            treatment.TreatmentParameterList.Add(new ValuedTextualTreatmentParameter()
            {
              Parameter = param,
              Value = value
            });
          }
        }
      }

      foreach (JobCustomInfoField field in _model.CustomInfoFields)
      {
        if (!treatment.ContainsCustomInfoField(field.ShortName))
        {
          treatment.CustomInfoFieldList.Add(new ValuedJobCustomInfoField() { Field = field });
        }
      }

    }

    /// <summary>
    /// This and the next three members forward directly to _materialParamCache, which holds the
    /// last used material parameter values.
    /// </summary>
    public bool ContainsMaterial(Material mat)
    {
      return _materialParamCache.ContainsMaterial(mat);
    }

    public bool ContainsValueFor(Material m, MaterialProperty matProp)
    {
      return _materialParamCache.ContainsValueFor(m, matProp);
    }

    public void SetLastUsedMaterialParameterValue(Material mat, MaterialProperty matProperty, TextualMaterialParameterValue value)
    {
      _materialParamCache.SetValue(mat, matProperty, value);
    }

    public TextualMaterialParameterValue GetMaterialParameterValue(Material mat, MaterialProperty matProperty)
    {
      return _materialParamCache.GetMaterialParameterValue(mat, matProperty);
    }

    private static void ShowDialogIncompleteTreatmentData()
    {
      ShowDialogIncompleteTreatmentData(null);
    }

    /// <summary>
    /// A null window is passed when the dialog has no owner.
    /// </summary>
    private static void ShowDialogIncompleteTreatmentData(Window w)
    {
      string text = string.Empty;
      // text starts empty and is passed by ref for the translation to fill.
      Config.Translation.TryTranslate("DentalDB.UI.Dialog.IncompleteTreatmentData", ref text);
      SolverenMessageBox.Show(w, text,
                              "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    /// <summary>
    /// The filter definition is loaded at most once and then cached in _toolTipFilterDefinition. If
    /// filterToolTip.xml is absent, _toolTipFilterDefinition stays null.
    /// </summary>
    private void LoadWorkTypeParameterFilterDefiniton()
    {
      var filterDefPath = Config.ApplicationSettings.ConfigDir + "\\" + "filterToolTip.xml";
      // Once the definition is cached, the outer condition is true, but the inner check skips
      // reading the file again. Deserialization errors reach the caller.
      if (_toolTipFilterDefinition != null || File.Exists(filterDefPath))
      {
        var serializer = new XmlSerializer(typeof(WorkTypeParameterFilterDefinition));
        if (_toolTipFilterDefinition == null)
        {
          using (var stream = new FileStream(filterDefPath, FileMode.Open, FileAccess.Read))
          {
            _toolTipFilterDefinition = (WorkTypeParameterFilterDefinition)serializer.Deserialize(stream);
          }
        }
      }
    }

    /// <summary>
    /// Builds the tooltip from the textual parameters listed in the filter definition, plus the
    /// tooth color, work type and material. It returns null when no filter definition can be
    /// loaded.
    /// </summary>
    public object CreateToolTip(ToothWork tw)
    {
      var toolTipString = "";
      toolTipString += ToolTipToothWorkFullName(tw);
      IList<AToothWorkParameter> wparams = new List<AToothWorkParameter>(tw.Items.Where(param => (param as TextualToothWorkParameter) != null));
      if (_toolTipFilterDefinition == null)
        LoadWorkTypeParameterFilterDefiniton();
      if (_toolTipFilterDefinition == null)
        return null;

      IDictionary<string, string> nameValuePairs = new Dictionary<string, string>();
      foreach (AToothWorkParameter wparam in wparams)
      {
        TextualToothWorkParameter param = wparam as TextualToothWorkParameter;

        var filter = _toolTipFilterDefinition.WorkTypeParameterFilterList.FirstOrDefault(el => el.ParameterName.Equals(param.ShortName));
        // Parameters not named in the filter are left out of the tooltip.
        if (filter == null) continue;

        var para = param.TextParameter;

        // Since && binds tighter than ||, a hidden parameter is shown only if the filter's
        // ShowHidden is set, and an advanced one only if ShowAdvanced is set. Parameters without a
        // TextParameter skip this check.
        if (para != null && (para.HiddenFromUser && !filter.ShowHidden || para.AdvancedParameter && !filter.ShowAdvanced))
        {
          continue;
        }

        // Unresolved parameters fall back to their raw strings for both the name and the value.
        var parameterDescription = param.TextParameter == null ? param.ParameterString : param.Description;
        var value = param.Value == null ? param.ValueString : param.Value.Description;
        // Dictionary.Add throws if two shown parameters share the same description.
        nameValuePairs.Add(
          parameterDescription, 
          value);
      }
      var toothColor = "";
      {
        if (tw.MaterialParameterList != null)
        {
          // The Color parameter is matched case-insensitively. Its value description is preferred
          // over the raw value string, and an empty color adds no row.
          var materialParameter =
            tw.MaterialParameterList.FirstOrDefault(
              mp => "Color".Equals(mp.ShortName, StringComparison.InvariantCultureIgnoreCase)) as ValuedTextualMaterialParameter;
          if (materialParameter != null)
          {
            var valuedMaterialTextParameter = materialParameter.Value as TextualMaterialParameterValue;
            if (valuedMaterialTextParameter != null)
              toothColor = valuedMaterialTextParameter.Description;
            else if (!string.IsNullOrEmpty(materialParameter.ValueString))
              toothColor = materialParameter.ValueString;
          }
        }

        if (!string.IsNullOrEmpty(toothColor))
          nameValuePairs.Add(Config.Translation["ToothWork.ToolTip.ToothColor"],toothColor);
      }

      IToothWorkToolTipControl info = new ToothWorkToolTipControl();
      // As in the title line, work type and material fall back to their raw strings when they are
      // not resolved.
      var workType = tw.WorkType == null ? tw.WorkTypeString : tw.WorkType.WorkName;
      info.WorkTypeName = workType;
      var material = tw.Material == null ? tw.MaterialString : tw.Material.FullName;
      info.MaterialName = material;
      info.ParameterNameValueList = nameValuePairs;

      return info;
    }

    private string ToolTipToothWorkFullName(ToothWork tw)
    {
      var material = tw.Material == null ? tw.MaterialString : tw.Material.FullName;
      var wt = tw.WorkType == null ? tw.WorkTypeString : tw.WorkType.WorkName;
      // The title has two lines: the work type, then the material.
      return wt + Environment.NewLine + material;
    }

    #region work param db

    /// <summary>
    /// With tooth works present, the switcher derives the new configuration from the current teeth
    /// using the view as die ID converter. The switch then keeps existing values, and the tooth
    /// list is redrawn. Without teeth, the user picks a configuration, and a null choice is ignored
    /// inside SwitchWorkParamsDB.
    /// </summary>
    private void ExecuteSwitchWorkParamsDB(object sender, ExecutedRoutedEventArgs e)
    {
      if(_workingCopy == null)
        return;
      if (_workingCopy.ToothList != null && _workingCopy.ToothList.Count != 0)
      {
        var switcher = new MaterialConfigurationSwitcher();
        var info = switcher.SwitchMaterialConfiguration(_workingCopy, (IDieIdToDieDisplayIdConverter)_treatmentView);
        // A null result from the switcher leaves the treatment unchanged.
        if(info == null)
          return;
        SwitchWorkParamsDB(info, true);
        _treatmentView.ClearToothWork();
        // The handler is detached while the list is set, so refilling the view does not run it.
        _treatmentView.DieDescriptionChanged -= TreatmentView_DieDescriptionChanged;
        _treatmentView.SetToothWorkList(_workingCopy.ToothList);
        _treatmentView.DieDescriptionChanged += TreatmentView_DieDescriptionChanged;
      }

      else
      {
        var workParamsInfo = WorkParamsSelectionControl.SelectWorkParams(_workingCopy.WorkParamsInfo);

        SwitchWorkParamsDB(workParamsInfo);
      }
    }

    /// <summary>
    /// Logs the switch, optionally saves the current values, rebuilds the parameters and custom
    /// info fields of _workingCopy from the new model, and copies them into _currentTreatment. The
    /// view is then refilled with its handlers detached. A null workParamsInfo does nothing.
    /// </summary>
    private void SwitchWorkParamsDB(WorkParamsInfo workParamsInfo, bool useExistingValues = false)
    {
      if (workParamsInfo != null)
      {
        // The previous hash comes from WorkParamsSHA, unless WorkParamsInfo is set; then its hash
        // and URI string are used, and otherwise the name stays empty.
        string prevWorkParamSHA = _workingCopy.WorkParamsSHA;
        string prevWorkParamName = "";
        if (_workingCopy.WorkParamsInfo != null)
        {
          prevWorkParamSHA = _workingCopy.WorkParamsInfo.Hash;
          prevWorkParamName = _workingCopy.WorkParamsInfo.ToUriString();
        }

        ErrorReporting.AddSessionEvent(
          string.Format("Material configuration switched: {0}-{1} to {2}-{3}", prevWorkParamSHA, prevWorkParamName,
            workParamsInfo.Hash, workParamsInfo.ToUriString()));

        Dictionary<string, string> texParameterValues = new Dictionary<string, string>();
        Dictionary<string, string> customInfoFieldValues = new Dictionary<string, string>();
        // Values are saved before the lists are cleared below. A duplicate ShortName or FieldId
        // would make Add throw.
        if (useExistingValues)
        {
          foreach (var param in _workingCopy.TreatmentParameterList)
          {
            texParameterValues.Add(param.ShortName, param.ValueString);
          }

          foreach (var value in _workingCopy.CustomInfoFieldList)
          {
            // These are keyed by FieldId and looked up below by the field's ShortName.
            customInfoFieldValues.Add(value.FieldId, value.Value);
          }
        }

        _treatmentView.WorkParamsInfo = workParamsInfo;
        _workingCopy.WorkParamsInfo = workParamsInfo;
        _workingCopy.TreatmentParameterList.Clear();

        // The model is switched before the loop, so the parameters below come from the new
        // configuration.
        _model.UpdateWorkParams(workParamsInfo);
        foreach (TextualTreatmentParameter param in _model.TreatmentParameters)
        {
          if (param.ParameterValueList.Count > 0)
          {
            var value = param.DefaultValue == null ? TextualTreatmentParameter.NO_DEFAULT_VALUE : param.DefaultValue;
            var valueString = value == null ? null : value.ShortName;
            // A saved value replaces the default whenever its ShortName exists in the new
            // configuration.
            if (useExistingValues)
            {
              var shortName = param.ShortName;
              if (texParameterValues.ContainsKey(shortName))
              {
                valueString = texParameterValues[shortName];
              }
            }
            // Guards against adding a parameter twice if the model lists the same ShortName more
            // than once.
            if (!_workingCopy.ContainsTreatmentParam(param.ShortName))
            {
              _workingCopy.TreatmentParameterList.Add(new ValuedTextualTreatmentParameter()
              {
                Parameter = param,
                ValueString = valueString
              });
            }
          }
        }

        _workingCopy.CustomInfoFieldList.Clear();
        foreach (JobCustomInfoField field in _model.CustomInfoFields)
        {
          if (!_workingCopy.ContainsCustomInfoField(field.ShortName))
          {
            string value = null;

            if (useExistingValues)
            {
              var shortName = field.ShortName;
              if (customInfoFieldValues.ContainsKey(shortName))
              {
                value = customInfoFieldValues[shortName];
              }
            }

            _workingCopy.CustomInfoFieldList.Add(new ValuedJobCustomInfoField() { Field = field, Value = value });
          }
        }

        // _currentTreatment gets copies of the rebuilt parameters, so right after the switch both
        // lists compare equal and the switch itself is not seen as a parameter change. Only
        // ParameterString, ValueString and EnforcedValueString are copied.
        _currentTreatment.TreatmentParameterList.Clear();
        foreach (ValuedTextualTreatmentParameter param in _workingCopy.TreatmentParameterList)
        {
          _currentTreatment.TreatmentParameterList.Add(new ValuedTextualTreatmentParameter()
          {
            ParameterString = param.ParameterString,
            ValueString = param.ValueString,
            EnforcedValueString = param.EnforcedValueString
          });
        }

        // Detached while the view is refilled and reattached right after.
        _treatmentView.TreatmentTextualParameterValueChanged -= TreatmentView_TreatmentTextualParameterValueChanged;
        _treatmentView.SetTextualTreatmentParameters(_workingCopy.TreatmentParameterList,
          _workingCopy.WorkInBothJaw());
        _treatmentView.TreatmentTextualParameterValueChanged += TreatmentView_TreatmentTextualParameterValueChanged;

        _currentTreatment.CustomInfoFieldList.Clear();
        foreach (ValuedJobCustomInfoField field in _workingCopy.CustomInfoFieldList)
        {
          // _currentTreatment keeps only the FieldId of each custom info field, so its stored
          // values are null.
          _currentTreatment.CustomInfoFieldList.Add(new ValuedJobCustomInfoField() { FieldId = field.FieldId });
        }
        // Stays detached while the working copy is updated, history is refreshed, fields are
        // preset and the view is refilled.
        _treatmentView.CustomInfoFieldValueChanged -= _treatmentView_CustomInfoFieldValueChanged;
        _workingCopy.UpdateWorkParams();
        UpdateHistoryManager(CurrentWorkParamsInfo, _workingCopy.CustomInfoFieldList);
        PresetCustomInfoFieldList(_workingCopy, this);
        _treatmentView.SetCustomInfoFields(_workingCopy.CustomInfoFieldList, this);
        _treatmentView.CustomInfoFieldValueChanged += _treatmentView_CustomInfoFieldValueChanged;
        // Only the switch that keeps existing values refreshes the workflow suggestion, the launch
        // state and the project path in the view.
        if (useExistingValues)
        {
          SuggestWorkFlowStep(_treatmentView);
          CanClickLaunchButton = !TreatmentHasUnsavedChanges() && CanSaveTreatment();
          _treatmentView.SetProjectFileSystemInfo(_currentTreatment.GetProjectAbsolutePath(), _currentTreatment.GetProjectId());
        }
      }
    }

    #endregion work param db

  }
}
