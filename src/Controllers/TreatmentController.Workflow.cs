/*
 * Works out which workflow step the treatment view should show next and the help text for that
 * step, and suggests a material for new tooth work. SuggestWorkFlowStep reads the current step and
 * the state of the working copy and the view, then assigns the next step through
 * CurrentWorkFlowStep. That property's setter calls SetWorkflowStepMessage, which translates the
 * step's help key and sends it to _treatmentView. For auto-connector work types, material
 * suggestions come from the work on the neighbouring teeth; otherwise they come from
 * _lastUsedMaterialForTreatment, which SetLastUsedMaterial fills newest first. The two
 * GetDefaultValuesForDepParam overloads build name-to-value maps of default values for dependent
 * textual parameters.
 */
using DentalConfig;
using static DentalConfig.ConfigBase;
using DentalConfig.FileFilters;
using DentalDB.Base.WorkParameters.Model;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.Base.WorkParameters.Model.Treatment;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.Parameters;
using DentalDB.DataAccess.Model.Treatment.TreatmentParameters;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Controllers;
using DentalDB.Import.Common;
using DentalDB.ToothWorkSelection;
using DentalDB.ToothWorkSelection.Controllers;
using DentalDB.Views;
using DentalDB.Views.Interfaces;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Xps.Packaging;

namespace DentalDB.Controllers
{
    public partial class TreatmentController : AbstractController, IToothWorkSelectionController, IJobCustomInfoFieldHistoryProvider, ITreatmentPresenter, IFilterCustomFunctionHandlerFactory
    {
        #region Concrete Methods

      
        /// <summary>
        /// Builds the defaults from the dependent list of the given tooth work parameter. Each
        /// entry's DependentParameterString becomes the key and its DependentParamValueString
        /// becomes the value.
        /// </summary>
        public IDictionary<string, string> GetDefaultValuesForDepParam(WorkType workType, Material material, TextualToothWorkParameter param, Practice practice)
        {         
            IDictionary<string, string> uncommittedValues = GetUncommittedDefaultClientChangesDependentTextual(practice);
          
            Dictionary<string, string> retVal = new Dictionary<string, string>();

            // Dictionary.Add throws ArgumentException when two entries in DependentParameterList
            // share the same DependentParameterString, so that list must name each dependent
            // parameter once.
            foreach (TextualDependentToothWorkParameter depParam in param.DependentParameterList)
            {
                retVal.Add(depParam.DependentParameterString, depParam.DependentParamValueString);
            }

            // An empty DependentParameterList yields an empty dictionary, not null.
            return retVal;
        }

        /// <summary>
        /// Returns this practice's uncommitted default changes that belong to the given work type
        /// and material, with the scoping prefix removed from each key.
        /// </summary>
        public IDictionary<string, string> GetDefaultValuesForDepParam(WorkType workType, Material material, TextualWorkTypeParameter param, ParamTextValue defValue, Practice practice)
        {
            IDictionary<string, string> uncommittedValues = GetUncommittedDefaultClientChangesDependentTextual(practice);
            Dictionary<string, string> retVal = new Dictionary<string, string>();

            foreach (KeyValuePair<string, string> kvp in uncommittedValues)
            {
                // Keys in the uncommitted map are scoped as workType$$material$$name. For example,
                // work type short name "CR" and material "ZR" give the prefix "CR$$ZR$$", so the
                // entry "CR$$ZR$$Shade" → "A2" comes back as "Shade" → "A2", while "CR$$PM$$Shade"
                // is skipped.
                string key = workType.ShortName + "$$" + material.ShortName + "$$";
                if (kvp.Key.StartsWith(key))
                {
                    retVal.Add(kvp.Key.Replace(key, ""), kvp.Value);
                }
            }

            // An empty result means that no uncommitted change matched this work type and
            // material.
            return retVal;
        }

        /// <summary>
        /// Materials are only suggested in Normal mode. In every other production mode, null is
        /// returned and nothing is preselected.
        /// </summary>
        public Material GetMaterialSuggestion(WorkType workType, string toothId)
        {
            if (CurrentProductionMode == ProductionModes.Normal)
                return GetMaterialSuggestionFromPatient(workType, toothId);
            else
                return null;
        }

        /// <summary>
        /// Suggests a material from the teeth on either side of toothId when the work type is an
        /// auto connector, and otherwise from the materials used most recently in this treatment. A
        /// candidate is returned only when the work type lists it in UsedMaterials, matched by
        /// ShortName against the stored material string.
        /// </summary>
        public Material GetMaterialSuggestionFromPatient(WorkType workType, string toothId)
        {
            // The view supplies the neighbouring tooth ids and the working copy supplies the work
            // on them; the branches below treat a null work as a neighbour with nothing placed on
            // it.
            string distalTooth = _treatmentView.GetDistalToothIdForTooth(toothId);
            string mesialTooth = _treatmentView.GetMesialToothIdForTooth(toothId);

            var distialWork = _workingCopy.GetToothWork(distalTooth);
            var mesialWork = _workingCopy.GetToothWork(mesialTooth);



            // For auto-connector types the neighbours decide alone. As soon as either neighbour
            // has work, the method returns from this block, possibly with null, and the last-used
            // list is never consulted. Control falls through to the loop below only when neither
            // neighbour has work.
            if (workType.AutoConnector)
            {
                if (mesialWork != null && distialWork != null)
                {
                    // With work on both sides, the material must match on both. For example,
                    // mesial ZR and distal ZR, with ZR listed for the work type, gives ZR; mesial
                    // ZR and distal PM gives null.
                    if (mesialWork.MaterialString == distialWork.MaterialString)
                    {
                        var md = workType.UsedMaterials.FirstOrDefault(wd => wd.Material.ShortName == mesialWork.MaterialString);
                        if (md != null)
                            return md.Material;
                        else
                            return null;
                    }
                    else
                        return null; // sind nicht gleich
                }
                else if (mesialWork != null && distialWork == null)
                {
                    // Only the mesial neighbour has work, so its material is used if the work type
                    // allows it.
                    var md = workType.UsedMaterials.FirstOrDefault(wd => wd.Material.ShortName == mesialWork.MaterialString);
                    if (md != null)
                        return md.Material;
                    else
                        return null;
                }
                else if (mesialWork == null && distialWork != null)
                {
                    // Mirror case: only the distal neighbour has work.
                    var di = workType.UsedMaterials.FirstOrDefault(wd => wd.Material.ShortName == distialWork.MaterialString);
                    if (di != null)
                        return di.Material;
                    else
                        return null;
                }
            }

            // The list holds the newest material first because SetLastUsedMaterial inserts at
            // index 0, so this returns the most recently used material that the work type accepts.
            // Example: list [ZR, PM] with UsedMaterials holding only PM returns PM.
            foreach (var material in _lastUsedMaterialForTreatment)
            {
                var candidate = workType.UsedMaterials.FirstOrDefault(wd => wd.Material.ShortName == material.ShortName);
                if (candidate != null)
                    return candidate.Material;
            }

            // Null here means no neighbour rule applied and no recent material is listed for this
            // work type.
            return null;
        }

        /// <summary>
        /// Records m as the most recent material by putting it at the front; null is ignored.
        /// Earlier entries for the same material stay in the list, which does not change the lookup
        /// above because that loop stops at the first match.
        /// </summary>
        private void SetLastUsedMaterial(Material m)
        {
            if (m != null)
                _lastUsedMaterialForTreatment.Insert(0, m);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Turns a workflow step into a translation key, translates it and hands both to the view.
        /// The key plus ".OnlineHelp" identifies the help topic, and the translated text is the
        /// advice shown. A step with no case here keeps the empty key, so the view receives
        /// ".OnlineHelp" as its help id.
        /// </summary>
        private void SetWorkflowStepMessage(WorkFlowStep step, ITreatmentView view)
        {
            string message = "";
            switch (step)
            {
                case WorkFlowStep.SelectCustomer:
                    message = "DentalDB.Help.Workflow.SelectCustomer";
                    break;
                case WorkFlowStep.SelectJobDetails:
                    // The job details step is phrased as setting a patient in Normal mode and
                    // as setting a batch job in every other mode.
                    if (_treatmentView.ProductionMode == ProductionModes.Normal)
                        message = "DentalDB.Help.Workflow.SetPatient";
                    else
                        message = "DentalDB.Help.Workflow.SetBatchJob";
                    break;
                case WorkFlowStep.SelecteTechnician:
                    message = "DentalDB.Help.Workflow.SelectTechnician";
                    break;
                case WorkFlowStep.SelectTreatmentParams:
                    message = "DentalDB.Help.Workflow.SelectTreatmentParam";
                    break;
                case WorkFlowStep.SelectToothWork:
                    // Tooth work help uses the Multidie text in every mode except Normal.
                    if (_treatmentView.ProductionMode == ProductionModes.Normal)
                        message = "DentalDB.Help.Workflow.SelectIndication";
                    else
                        message = "DentalDB.Help.Workflow.SelectIndication.Multidie";
                    break;
                case WorkFlowStep.SaveJob:
                    message = "DentalDB.Help.Workflow.SaveJob";
                    break;
                case WorkFlowStep.SelectAction:
                    message = "DentalDB.Help.Workflow.SelectActionFromToolbar";
                    break;
                case WorkFlowStep.ResaveJobToSwitchToRegJaws:
                    message = "DentalDB.Help.Workflow.ResaveJobToSwitchToEnforcedAntagonistType";
                    break;
                 case WorkFlowStep.FillCustomInfoFields:
                    message = "DentalDB.Help.Workflow.FillCustomInfoFields";
                    break;
            }
            // translation starts out as the key itself, so if TryTranslate does not overwrite it,
            // the raw key is what the view displays.
            string translation = message;
            ConfigBase.Translation.TryTranslate(message, ref translation);

            // For the parameter step, the advice also names the first parameter that still lacks a
            // value, giving the translated text followed by a space and that parameter's
            // Description.
            if (step == WorkFlowStep.SelectTreatmentParams)
            {
                if (!ValuedTextualTreatmentParameter.AllTextualTreatmentParameterValuesSet(_workingCopy.TreatmentParameterList))
                {
                    // The Description access relies on GetFirstUnsetTreatmentParameter
                    // returning a parameter whenever AllTextualTreatmentParameterValuesSet is
                    // false, so both checks must agree on what counts as unset.
                    ValuedAbstractTreatmentParameter paramToSet = ValuedTextualTreatmentParameter.GetFirstUnsetTreatmentParameter(_workingCopy.TreatmentParameterList);
                    translation = translation + " " + paramToSet.Description;
                }

            }
            // The help id is built from the untranslated key, so it stays the same whatever the
            // display language.
            view.SetWorkFlowAdvice(message + ".OnlineHelp", translation);
        }

        /// <summary>
        /// Assign the step only through this property. The setter refreshes the advice on
        /// _treatmentView, and writing _currWorkFlowStep directly would leave the displayed advice
        /// stale.
        /// </summary>
        private WorkFlowStep CurrentWorkFlowStep
        {
            get
            {
                return _currWorkFlowStep;
            }
            set
            {
                _currWorkFlowStep = value;
                // This runs on every assignment, even when the value does not change, so the
                // self-assignments in SuggestWorkFlowStep re-translate and re-send the advice,
                // including a newly first unset parameter name.
                SetWorkflowStepMessage(value, _treatmentView);
            }
        }

        /// <summary>
        /// Moves the workflow by at most one step per call. It looks at the current step, checks
        /// the job's state in a fixed order and assigns the step for the first item still open.
        /// Imported jobs use a shorter rule set without the practice, patient and technician
        /// checks; every other job goes through the full set. A branch with an empty body keeps the
        /// current step and, since nothing is assigned, does not refresh the advice.
        /// </summary>
        private void SuggestWorkFlowStep(ITreatmentView view)
        {
            // Imported jobs return before the second switch, so for them the view argument is
            // never read.
            if (this._workingCopy.IsImported )
            {
                switch (this.CurrentWorkFlowStep)
                {
                    case WorkFlowStep.SelectJobDetails:
                        {
                            // From job details, an imported job goes to the first open item in the
                            // order treatment parameters, tooth work, custom info fields. With all
                            // of them done it goes to SaveJob without checking TreatmentSaved, so
                            // a saved job reaches SelectAction only on the next call, through the
                            // SaveJob case.
                            if (this._workingCopy.HasUnSetTreatmentParams())
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.SelectTreatmentParams;
                            }
                            else if (this._workingCopy.ToothList.Count == 0)
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.SelectToothWork;
                            }
                            else if (!ValuedJobCustomInfoField.AllValuesSet(this._workingCopy.CustomInfoFieldList))
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.FillCustomInfoFields;
                            }
                            else
                            {

                                this.CurrentWorkFlowStep = WorkFlowStep.SaveJob;
                            }

                            break;
                        }
                    case WorkFlowStep.SelectTreatmentParams:
                        {
                            // While parameters are still unset, the step stays as it is and the
                            // advice is not refreshed.
                            if (this._workingCopy.HasUnSetTreatmentParams())
                            {

                            }
                            else if (this._workingCopy.ToothList.Count == 0)
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.SelectToothWork;
                            }
                            else if (!ValuedJobCustomInfoField.AllValuesSet(this._workingCopy.CustomInfoFieldList))
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.FillCustomInfoFields;
                            }
                            else
                            {

                                this.CurrentWorkFlowStep = WorkFlowStep.SaveJob;
                            }

                            break;
                        }
                    case WorkFlowStep.SelectToothWork:
                        {
                            if (this._workingCopy.HasUnSetTreatmentParams())
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.SelectTreatmentParams;
                            }
                            else if (this._workingCopy.ToothList.Count == 0)
                            {
                                // Re-assigning SelectToothWork keeps the step but, through the
                                // setter, sends its advice again.
                                this.CurrentWorkFlowStep = WorkFlowStep.SelectToothWork;
                            }
                            else if (!ValuedJobCustomInfoField.AllValuesSet(this._workingCopy.CustomInfoFieldList))
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.FillCustomInfoFields;
                            }
                            else
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.SaveJob;
                            }

                            break;
                        }
                    case WorkFlowStep.SaveJob:
                        {
                            // Once all items are done, an unsaved job stays in SaveJob because no
                            // branch matches. A saved job moves to the resave step when
                            // IsAntaNeedToBeChangedOnSave is true, and to SelectAction otherwise.
                            if (this._workingCopy.HasUnSetTreatmentParams())
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.SelectTreatmentParams;
                            }
                            else if (this._workingCopy.ToothList.Count == 0)
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.SelectToothWork;
                            }
                            else if (!ValuedJobCustomInfoField.AllValuesSet(this._workingCopy.CustomInfoFieldList))
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.FillCustomInfoFields;
                            }
                            else if (this._workingCopy.TreatmentSaved)
                            {
                                if (IsAntaNeedToBeChangedOnSave)
                                {
                                    CurrentWorkFlowStep = WorkFlowStep.ResaveJobToSwitchToRegJaws;
                                }
                                else
                                {
                                    this.CurrentWorkFlowStep = WorkFlowStep.SelectAction;
                                }
                            }
                            break;
                        }
                    case WorkFlowStep.SelectAction:
                        {
                            // SelectAction sends the job back to the first open item, or to
                            // SaveJob if it is unsaved, or to the resave step. With everything
                            // done and the flag clear, the step stays.
                            if (this._workingCopy.HasUnSetTreatmentParams())
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.SelectTreatmentParams;
                            }
                            else if (this._workingCopy.ToothList.Count == 0)
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.SelectToothWork;
                            }
                            else if (!ValuedJobCustomInfoField.AllValuesSet(this._workingCopy.CustomInfoFieldList))
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.FillCustomInfoFields;
                            }
                            else if (this._workingCopy.TreatmentSaved == false)
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.SaveJob;
                            }

                            else if (IsAntaNeedToBeChangedOnSave)
                            {
                                CurrentWorkFlowStep = WorkFlowStep.ResaveJobToSwitchToRegJaws;
                            }

                            break;
                        }
                    case WorkFlowStep.ResaveJobToSwitchToRegJaws:
                        {
                            // From this step and from FillCustomInfoFields, missing custom field
                            // values are checked before an empty tooth list, unlike the earlier
                            // cases. So with both open, the job goes to FillCustomInfoFields
                            // first.
                            if (this._workingCopy.HasUnSetTreatmentParams())
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.SelectTreatmentParams;
                            }
                            else if (!ValuedJobCustomInfoField.AllValuesSet(this._workingCopy.CustomInfoFieldList))
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.FillCustomInfoFields;
                            }
                            else if (this._workingCopy.ToothList.Count == 0)
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.SelectToothWork;
                            }
                            else if (this._workingCopy.TreatmentSaved == false)
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.SaveJob;
                            }
                            else if (!IsAntaNeedToBeChangedOnSave)
                            {
                                // Once the flag clears, the job moves to SelectAction; while it is
                                // still set, the resave step stays.
                                CurrentWorkFlowStep = WorkFlowStep.SelectAction;
                            }
                            break;
                        }
                    case WorkFlowStep.FillCustomInfoFields:
                        {
                            // Every branch of this case assigns a step. For example, parameters
                            // set, fields filled, three teeth, the job saved and
                            // IsAntaNeedToBeChangedOnSave true lead to ResaveJobToSwitchToRegJaws.
                            if (this._workingCopy.HasUnSetTreatmentParams())
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.SelectTreatmentParams;
                            }
                            else if (!ValuedJobCustomInfoField.AllValuesSet(this._workingCopy.CustomInfoFieldList))
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.FillCustomInfoFields;
                            }
                            else if (this._workingCopy.ToothList.Count == 0)
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.SelectToothWork;
                            }
                            else if (this._workingCopy.TreatmentSaved == false)
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.SaveJob;
                            }
                            else if (!IsAntaNeedToBeChangedOnSave)
                            {
                                this.CurrentWorkFlowStep = WorkFlowStep.SelectAction;
                            }
                            else
                            {
                                CurrentWorkFlowStep = WorkFlowStep.ResaveJobToSwitchToRegJaws;
                            }
                            break;
                        }
                    // Any step not listed for imported jobs, such as SelectCustomer
                    // or SelecteTechnician, falls back to SelectAction.
                    default:
                        {
                            CurrentWorkFlowStep = WorkFlowStep.SelectAction;
                            break;
                        }
                }
                // Without this return, an imported job would also run through the full rule set
                // below and could be moved a second time in the same call.
                return;
            }
            // Full rule set for jobs that were not imported. Checks run in the order practice,
            // patient, technician (only when TechnicianSelectionRequired is set in the application
            // settings), treatment parameters, tooth work, custom info fields, then saving. Most
            // cases keep the current step while that step's own item is still open. A step with no
            // case here is left unchanged.
            switch (CurrentWorkFlowStep)
            {
                case WorkFlowStep.SelectCustomer:
                    {
                        // Without a practice nothing else is checked and the step stays. Example:
                        // practice set and patient missing gives SelectJobDetails. Practice,
                        // patient and technician set, with all parameters, three teeth, fields
                        // filled, the flag clear and the job saved, gives SelectAction.
                        if (view.Practice == null)
                        {
                        }
                        else if (view.Patient == null)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectJobDetails;
                        }
                        else if (view.Technician == null && Config.ApplicationSettings.TechnicianSelectionRequired)
                        {
                            // A missing technician blocks progress only when the application
                            // settings require technician selection.
                            this.CurrentWorkFlowStep = WorkFlowStep.SelecteTechnician;
                        }
                        else if (this._workingCopy.HasUnSetTreatmentParams())
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectTreatmentParams;
                        }
                        else if (this._workingCopy.ToothList.Count == 0)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectToothWork;
                        }
                        else if (IsAntaNeedToBeChangedOnSave)
                        {
                            // In this case IsAntaNeedToBeChangedOnSave is checked before the
                            // custom fields and before TreatmentSaved. So a job with that flag set
                            // goes to the resave step even when fields are empty or it is unsaved.
                            CurrentWorkFlowStep = WorkFlowStep.ResaveJobToSwitchToRegJaws;
                        }
                        else if (!ValuedJobCustomInfoField.AllValuesSet(this._workingCopy.CustomInfoFieldList))
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.FillCustomInfoFields;
                        }
                        else if (this._workingCopy.TreatmentSaved == false)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SaveJob;
                        }
                        else
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectAction;
                        }
                        break;
                    }
                case WorkFlowStep.SelectJobDetails:
                    {
                        if (view.Practice == null)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectCustomer;
                        }
                        else if (view.Patient == null)
                        {

                        }
                        else if (view.Technician == null && Config.ApplicationSettings.TechnicianSelectionRequired)
                        {
                            CurrentWorkFlowStep = WorkFlowStep.SelecteTechnician;
                        }
                        else if (this._workingCopy.HasUnSetTreatmentParams())
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectTreatmentParams;
                        }
                        else if (this._workingCopy.ToothList.Count == 0)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectToothWork;
                        }
                        else if (!ValuedJobCustomInfoField.AllValuesSet(this._workingCopy.CustomInfoFieldList))
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.FillCustomInfoFields;
                        }
                        else
                        {

                            // From job details a complete job goes to SaveJob without a
                            // TreatmentSaved check; on the next call the SaveJob case forwards a
                            // saved job.
                            this.CurrentWorkFlowStep = WorkFlowStep.SaveJob;
                        }

                        break;
                    }
                case WorkFlowStep.SelecteTechnician:
                    {
                        if (view.Practice == null)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectCustomer;
                        }
                        else if (view.Patient == null)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectJobDetails;
                        }
                        else if (view.Technician == null && Config.ApplicationSettings.TechnicianSelectionRequired)
                        {

                        }
                        else if (this._workingCopy.HasUnSetTreatmentParams())
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectTreatmentParams;
                        }
                        else if (this._workingCopy.ToothList.Count == 0)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectToothWork;
                        }
                        else if (!ValuedJobCustomInfoField.AllValuesSet(this._workingCopy.CustomInfoFieldList))
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.FillCustomInfoFields;
                        }
                        else
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SaveJob;
                        }
                        break;
                    }
                case WorkFlowStep.SelectTreatmentParams:
                    {
                        if (view.Practice == null)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectCustomer;
                        }
                        else if (view.Patient == null)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectJobDetails;
                        }
                        else if (view.Technician == null && Config.ApplicationSettings.TechnicianSelectionRequired)
                        {
                            CurrentWorkFlowStep = WorkFlowStep.SelecteTechnician;
                        }
                        else if (this._workingCopy.HasUnSetTreatmentParams())
                        {

                        }
                        else if (this._workingCopy.ToothList.Count == 0)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectToothWork;
                        }
                        else if (!ValuedJobCustomInfoField.AllValuesSet(this._workingCopy.CustomInfoFieldList))
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.FillCustomInfoFields;
                        }
                        else
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SaveJob;
                        }
                        break;
                    }
                case WorkFlowStep.SelectToothWork:
                    {
                        if (view.Practice == null)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectCustomer;
                        }
                        else if (view.Patient == null)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectJobDetails;
                        }
                        else if (view.Technician == null && Config.ApplicationSettings.TechnicianSelectionRequired)
                        {
                            CurrentWorkFlowStep = WorkFlowStep.SelecteTechnician;
                        }
                        else if (this._workingCopy.HasUnSetTreatmentParams())
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectTreatmentParams;
                        }
                        else if (this._workingCopy.ToothList.Count == 0)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectToothWork;
                        }
                        else if (!ValuedJobCustomInfoField.AllValuesSet(this._workingCopy.CustomInfoFieldList))
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.FillCustomInfoFields;
                        }
                        else
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SaveJob;
                        }
                        break;
                    }
                case WorkFlowStep.SaveJob:
                    {
                        // SaveJob first sends the job back to any earlier open item, in the same
                        // order as the other cases.
                        if (view.Practice == null)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectCustomer;
                        }
                        else if (view.Patient == null)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectJobDetails;
                        }
                        else if (view.Technician == null && Config.ApplicationSettings.TechnicianSelectionRequired)
                        {
                            CurrentWorkFlowStep = WorkFlowStep.SelecteTechnician;
                        }
                        else if (this._workingCopy.HasUnSetTreatmentParams())
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectTreatmentParams;
                        }
                        else if (this._workingCopy.ToothList.Count == 0)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectToothWork;
                        } 
                        else if (!ValuedJobCustomInfoField.AllValuesSet(this._workingCopy.CustomInfoFieldList))
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.FillCustomInfoFields;
                        }
                        else if (_changedCustomInfoValues.Any())
                        {
                            // Pending custom info changes keep the job in SaveJob even when
                            // TreatmentSaved is true, so edited field values must be saved before
                            // the workflow moves on.
                            CurrentWorkFlowStep = WorkFlowStep.SaveJob;
                        }
                        else if (this._workingCopy.TreatmentSaved)
                        {
                            // An unsaved job with no pending changes matches no branch and also
                            // stays in SaveJob without refreshing the advice.
                            if (IsAntaNeedToBeChangedOnSave)
                            {
                                CurrentWorkFlowStep = WorkFlowStep.ResaveJobToSwitchToRegJaws;
                            }
                            else
                            {
                                CurrentWorkFlowStep = WorkFlowStep.SelectAction;
                            }
                        }
                        break;
                    }
                case WorkFlowStep.SelectAction:
                    {
                        if (view.Practice == null)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectCustomer;
                        }
                        else if (view.Patient == null)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectJobDetails;
                        }
                        else if (view.Technician == null && Config.ApplicationSettings.TechnicianSelectionRequired)
                        {
                            CurrentWorkFlowStep = WorkFlowStep.SelecteTechnician;
                        }
                        else if (this._workingCopy.HasUnSetTreatmentParams())
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectTreatmentParams;
                        }
                        else if (this._workingCopy.ToothList.Count == 0)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectToothWork;
                        }
                        else if (!ValuedJobCustomInfoField.AllValuesSet(this._workingCopy.CustomInfoFieldList))
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.FillCustomInfoFields;
                        }
                        else if (!this._workingCopy.TreatmentSaved || _changedCustomInfoValues.Any())
                        {
                            // Either an unsaved job or pending custom info changes send the
                            // workflow back to SaveJob. With neither, the resave step follows when
                            // IsAntaNeedToBeChangedOnSave is set; otherwise the step stays.
                            this.CurrentWorkFlowStep = WorkFlowStep.SaveJob;
                        } 
                        else if (IsAntaNeedToBeChangedOnSave)
                        {
                            CurrentWorkFlowStep = WorkFlowStep.ResaveJobToSwitchToRegJaws;
                        }

                        break;
                    }
                case WorkFlowStep.ResaveJobToSwitchToRegJaws:
                    {
                        // Here too custom fields come before the tooth list. The step stays while
                        // the job is saved and IsAntaNeedToBeChangedOnSave remains true.
                        if (view.Practice == null)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectCustomer;
                        }
                        else if (view.Patient == null)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectJobDetails;
                        }
                        else if (view.Technician == null && Config.ApplicationSettings.TechnicianSelectionRequired)
                        {
                            CurrentWorkFlowStep = WorkFlowStep.SelecteTechnician;
                        }
                        else if (this._workingCopy.HasUnSetTreatmentParams())
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectTreatmentParams;
                        }
                        else if (!ValuedJobCustomInfoField.AllValuesSet(this._workingCopy.CustomInfoFieldList))
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.FillCustomInfoFields;
                        }
                        else if (this._workingCopy.ToothList.Count == 0)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectToothWork;
                        }
                        else if (this._workingCopy.TreatmentSaved == false)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SaveJob;
                        }
                        else if (IsAntaNeedToBeChangedOnSave == false)
                        {
                            // The flag has cleared on a saved, complete job, so the workflow moves
                            // to SelectAction.
                            CurrentWorkFlowStep = WorkFlowStep.SelectAction;
                        }

                        break;
                    }
                case WorkFlowStep.FillCustomInfoFields:
                    {
                        // Every branch of this case assigns a step, so the advice is refreshed on
                        // each call even when the step stays FillCustomInfoFields.
                        if (view.Practice == null)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectCustomer;
                        }
                        else if (view.Patient == null)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectJobDetails;
                        }
                        else if (view.Technician == null && Config.ApplicationSettings.TechnicianSelectionRequired)
                        {
                            CurrentWorkFlowStep = WorkFlowStep.SelecteTechnician;
                        }
                        else if (this._workingCopy.HasUnSetTreatmentParams())
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectTreatmentParams;
                        }
                        else if (!ValuedJobCustomInfoField.AllValuesSet(this._workingCopy.CustomInfoFieldList))
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.FillCustomInfoFields;
                        }
                        else if (this._workingCopy.ToothList.Count == 0)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SelectToothWork;
                        }
                        else if (!this._workingCopy.TreatmentSaved)
                        {
                            this.CurrentWorkFlowStep = WorkFlowStep.SaveJob;
                        }
                        else if (IsAntaNeedToBeChangedOnSave == false )
                        {
                            CurrentWorkFlowStep = WorkFlowStep.SelectAction;
                        }
                        else
                        {
                            // Reached only when everything is filled, the job is saved and
                            // IsAntaNeedToBeChangedOnSave is true.
                            CurrentWorkFlowStep = WorkFlowStep.ResaveJobToSwitchToRegJaws;
                        }

                        break;
                    }
            }
        }

        #endregion


    }
}
