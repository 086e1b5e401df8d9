/*
 * Handles a tooth work picked in the selection dialog, and supplies highlight colours for numeric
 * parameters in the tooth work dialog. ToothWorkSelected merges the chosen work into the working
 * copy of the treatment. When an existing tooth's material changes, it may ask whether to carry
 * the change to the tooth's bridge or to other teeth and bridges with the old material, rewrites
 * those tooth works and recomputes bridge connectors. It then sends the affected teeth to the
 * treatment view and records the last used material and parameter values. The GetColorResolver
 * overloads map parameter values to colours from the factory value, the practice's stored and
 * unsaved custom definitions, and uncommitted default changes, and return through a ref argument
 * the value to preselect.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.Parameters;
using DentalDB.Views.Interfaces;
using DentalDB.DataAccess.DAO;
using DentalDB.Base.WorkParameters.Model;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.ToothWorkSelection.Views;
using DentalConfig;
using static DentalConfig.ConfigBase;
using DentalDB.ToothWorkSelection.Controllers;
using DentalDB.Import.Common;
using DentalDB.DentalObjects.Controllers;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Media;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;
using DentalDB.Base.WorkParameters.DAO;
using DentalDB.DentalObjects.Utils;
using DentalDB.DataAccess.Model.Treatment.MaterialParameters;
using DentalConfigControl;
using DentalDB.DentalObjects;
using Ionic.Zip;
using DentalConfig.FileFilters;
using System.ComponentModel;
using static DentalDB.Config;
using GalaSoft.MvvmLight.Command;

namespace DentalDB.Controllers
{
    public partial class TreatmentController : AbstractController, IToothWorkSelectionController, ITreatmentPresenter, IJobCustomInfoFieldHistoryProvider, IFilterCustomFunctionHandlerFactory
    {
        /**************  Selection View Methods  **************/
        #region Selection View Methods

        /// <summary>
        /// Handles all the necessary actions that occur when a tooth work is selected
        /// from the tooth work selection dialog, such as adding the selected 
        /// work to the current treatment, etc.
        /// </summary>
        public void ToothWorkSelected(ToothWork tw, bool isDragDrop)
        {
            // Recorded before anything else. The null check here covers only this line; every
            // later step reads tw.ToothId and tw.Material directly.
            LastModifiedToothId = (tw == null) ? null : tw.ToothId;

            SetLastToothWork(tw, isDragDrop);

            //First, we prepare the list of teeth that are affected by the change,
            //so we can pass this list on to the tooth work list
            List<ToothWork> affectedTeeth = new List<ToothWork>();
            // Stays null unless the material changed in Normal mode or the tooth belongs to a
            // bridge; every later use of it is guarded by a null check or by
            // bridgeModificationNeeded.
            ToothBridge updatedBridge = null;
            // The selected tooth is always the first entry of the list the view refreshes; teeth
            // rewritten below are appended after it.
            affectedTeeth.Add(tw);
            IWorkTypeDAO workTypeDAO = CurrentWorkParamsDAOFactory.WorkTypeDAO;

            // An existing tooth work means this is an edit, which may spread to other teeth.
            // Otherwise the branch at the bottom simply adds the new work.
            if (_workingCopy.ContainsToothWork(tw.ToothId))
            {
                string newMaterialName = tw.MaterialString;
                string oldMaterialName = _workingCopy.GetToothWork(tw.ToothId).MaterialString;
                string oldWorkTypeName = _workingCopy.GetToothWork(tw.ToothId).WorkTypeString;

                // NoBridgeConnectors of the old and new material later decide IsOldWork for
                // rewritten loose teeth.
                bool oldMaterialConnector = _workingCopy.GetToothWork(tw.ToothId).Material != null 
                    && _workingCopy.GetToothWork(tw.ToothId).Material.NoBridgeConnectors;
                bool newMaterialConnector = tw.Material != null
                    && tw.Material.NoBridgeConnectors;

                // Maps each loose tooth id to the work definition it would get with the new
                // material; only teeth whose work type defines that material are listed.
                Dictionary<string, WorkDefinition> looseTeethToSetTheSameWorkDefinition = new Dictionary<string, WorkDefinition>();

                // Never reassigned, so the selected tooth ends with IsOldWork set to true in every
                // path through the edit branch.
                bool toothWasNotOldWork = true;
                // Case-insensitive, so "Zirconia" and "zirconia" count as the same material and
                // skip the whole replace dialog.
                bool materialChanged = !newMaterialName.Equals(oldMaterialName, StringComparison.InvariantCultureIgnoreCase);  
                bool bridgeModificationNeeded = false;
                if (materialChanged)
                {
                    // Bridges are only considered in Normal mode; in other modes updatedBridge
                    // stays null, so the "in bridge" option is never offered.
                    if (CurrentProductionMode == ProductionModes.Normal)
                        updatedBridge = _workingCopy.GetTeethInBridge(tw.ToothId, false);

                    // Bridges other than the selected tooth's own bridge that support the new
                    // material and currently use the old one; offered through the "same material"
                    // option.
                    List<ToothBridge> otherEligibleBridges = new List<ToothBridge>();
                    // Bridges whose teeth are all rewritten to the new material; filled according
                    // to the user's choice below.
                    List<ToothBridge> bridgesToUpdate = new List<ToothBridge>();

                    if (CurrentProductionMode == ProductionModes.Normal)
                    {
                        List<ToothBridge> bridgesInTreatment = _workingCopy.GetBridgesInTreatment();
                        foreach (ToothBridge bridge in bridgesInTreatment)
                        {
                            // The tooth's own bridge is excluded here because it is handled
                            // through the separate "in bridge" option.
                            if (updatedBridge == null || updatedBridge.BridgeId != bridge.BridgeId)
                            {
                                if (bridge.IsMaterialSupported(newMaterialName) && bridge.IsMaterialSet(oldMaterialName))
                                {
                                    otherEligibleBridges.Add(bridge);
                                }
                            }
                        }
                    }

                    foreach (var looseTooth in _workingCopy.GetLooseTeeth())
                    {
                        // Unlike the case-insensitive check above, this comparison is exact, so a
                        // loose tooth whose material differs only in letter case is not offered
                        // for the change.
                        if (looseTooth.ToothId != tw.ToothId && looseTooth.MaterialString == oldMaterialName)
                        {
                            var workType = workTypeDAO.GetItem(looseTooth.WorkTypeString);
                            if (workType != null)
                            {
                                var workDefinition = workType.GetWorkDefinition(newMaterialName);
                                if (workDefinition != null)
                                {
                                    looseTeethToSetTheSameWorkDefinition.Add(looseTooth.ToothId, workDefinition);
                                }
                            }
                        }
                    }

                    #region DetermineWaysToReplaceMaterial

                    // Bit flags, so the "same material" choice can also carry the complete-bridge
                    // flag. For example, 4 | 2 = 6 updates the own bridge as well as the matching
                    // teeth.
                    const int MATERIAL_REPLACE_THIS_TOOTH_ONLY = 1;
                    const int MATERIAL_REPLACE_COMPLETE_BRIDGE = 2;
                    const int MATERIAL_REPLACE_ALL_MATCHING_RECONSTRUCTIONS = 4;

                    // Resource keys for the choices in the dialog; the selected index is mapped
                    // back to a key in the switch below.
                    List<String> materialReplaceOptions = new List<String>();
                    materialReplaceOptions.Add("ChangeMaterialForThisToothOnly");
                    // The bridge option needs a bridge that accepts the new material, and is not
                    // offered when the tooth's old work type is the missing-tooth id.
                    if (updatedBridge != null
                        && updatedBridge.IsMaterialSupported(newMaterialName)
                        && oldWorkTypeName != Config.ApplicationSettings.MissingToothId)
                    {
                            materialReplaceOptions.Add("ChangeMaterialInBridge");
                    }

                    if (looseTeethToSetTheSameWorkDefinition.Count > 0 || otherEligibleBridges.Count > 0)
                        materialReplaceOptions.Add("ChangeMaterialForRecosWithSameMaterial");

                    int materialReplaceOption = MATERIAL_REPLACE_THIS_TOOTH_ONLY;

                    // With only the "this tooth" option available, no dialog is shown and the
                    // change stays on the selected tooth.
                    if (materialReplaceOptions.Count > 1)
                    {
                        int userSelection = MultiMessageBox.Show("MaterialReplaceForPreparations", ToothWorkDialogWindow, materialReplaceOptions);

                        switch (materialReplaceOptions[userSelection])
                        {
                            case "ChangeMaterialForThisToothOnly":
                                materialReplaceOption = MATERIAL_REPLACE_THIS_TOOTH_ONLY;
                                break;
                            case "ChangeMaterialInBridge":
                                materialReplaceOption = MATERIAL_REPLACE_COMPLETE_BRIDGE;
                                break;
                            case "ChangeMaterialForRecosWithSameMaterial":
                                materialReplaceOption = MATERIAL_REPLACE_ALL_MATCHING_RECONSTRUCTIONS;
                                // Choosing the "same material" option also includes the tooth's
                                // own bridge whenever that bridge supports the new material,
                                // without checking the missing-tooth condition used when building
                                // the list.
                                if (updatedBridge != null && updatedBridge.IsMaterialSupported(newMaterialName))
                                    materialReplaceOption |= MATERIAL_REPLACE_COMPLETE_BRIDGE;
                                break;
                        }
                    }


                    bool completeBridgeMaterialReplace = (materialReplaceOption & MATERIAL_REPLACE_COMPLETE_BRIDGE) == MATERIAL_REPLACE_COMPLETE_BRIDGE;

                    if (completeBridgeMaterialReplace)
                    {
                        bridgesToUpdate.Add(updatedBridge);
                    }

                    // True when the bridge option was offered but not chosen. The tooth is then
                    // still swapped inside its bridge, keeping its old neighbours, further below.
                    bridgeModificationNeeded = materialReplaceOptions.Contains("ChangeMaterialInBridge") && !completeBridgeMaterialReplace;

                    // Rewrites each collected loose tooth and queues the other eligible bridges
                    // for the bridge loop.
                    if ((materialReplaceOption & MATERIAL_REPLACE_ALL_MATCHING_RECONSTRUCTIONS) == MATERIAL_REPLACE_ALL_MATCHING_RECONSTRUCTIONS)
                    {
                        foreach (string looseToothId in looseTeethToSetTheSameWorkDefinition.Keys)
                        {
                            ToothWork newLooseTooth = CreateToothWorkFromWorkDefinition(looseToothId, looseTeethToSetTheSameWorkDefinition[looseToothId], _treatmentView.Practice);

                            // A loose tooth gets IsOldWork false only when the change goes from a
                            // material without bridge connectors to one with them; every other
                            // combination gets true.
                            if (oldMaterialConnector && !newMaterialConnector)
                            {
                                newLooseTooth.IsOldWork = false;
                            }
                            else
                            {
                                newLooseTooth.IsOldWork = true;
                            }

                            _workingCopy.ReplaceToothWork(newLooseTooth);
                            affectedTeeth.Add(newLooseTooth);
                        }
                        bridgesToUpdate.AddRange(otherEligibleBridges);
                    }
                    #endregion

                    //update every modifiable bridge
                    foreach (ToothBridge tb in bridgesToUpdate)
                    {
                        // A bridge tooth whose work type has no work definition for the new
                        // material keeps its current work.
                        foreach (string looseBridgeTooth in tb.ToothIdList)
                        {
                            var workType = workTypeDAO.GetItem(tb.GetToothWork(looseBridgeTooth).WorkTypeString);
                            if (workType != null)
                            {
                                var workDefinition = workType.GetWorkDefinition(newMaterialName);
                                if (workDefinition != null)
                                {
                                    ToothWork newBridgeTooth = null;
                                    // In the selected tooth's own bridge, tw itself is stored
                                    // instead of a freshly built work, so the user's chosen
                                    // parameters are kept.
                                    if (tb.Equals(updatedBridge) && tw.ToothId == looseBridgeTooth)
                                        newBridgeTooth = tw;
                                    else
                                        newBridgeTooth = CreateToothWorkFromWorkDefinition(looseBridgeTooth, workDefinition, _treatmentView.Practice);

                                    newBridgeTooth.IsOldWork = true;
                                    tb.ReplaceToothWork(newBridgeTooth);
                                    affectedTeeth.Add(newBridgeTooth);

                                    tb.ReplaceToothWork(newBridgeTooth);
                                    // Written both to the bridge and to the working copy so that
                                    // the two stay consistent.
                                    _workingCopy.ReplaceToothWork(newBridgeTooth);
                                }
                            }
                        }

                        // Connectors are recomputed after all teeth of the bridge carry the new
                        // material, because connector rules depend on the materials.
                        BridgeHelper.ProceedConnectorsInBridge(tb);
                    }
                    
                    // If the own bridge was not rewritten, the new work is still swapped into it
                    // and all of its teeth are refreshed in the view.
                    if (updatedBridge != null && (bridgesToUpdate == null || !bridgesToUpdate.Contains(updatedBridge)))
                    {
                        updatedBridge.ReplaceToothWork(tw);
                        BridgeHelper.ProceedConnectorsInBridge(updatedBridge);
                        affectedTeeth.AddRange(updatedBridge);
                    }
                }
                else if (_workingCopy.IsToothInBridge(tw.ToothId))
                {
                    // The material is unchanged but the tooth is in a bridge, so the bridge must
                    // be refreshed with the new work and its connectors recomputed.
                    updatedBridge = _workingCopy.GetTeethInBridge(tw.ToothId, false);
                    bridgeModificationNeeded = true;

                    // Filters out the selected tooth, which is already at the head of
                    // affectedTeeth, so it is not listed twice.
                    affectedTeeth.AddRange(updatedBridge.Where(t => t.ToothId != tw.ToothId));
                }

                // The working copy is updated in every edit path, after any bridge and loose-tooth
                // rewrites above.
                _workingCopy.ReplaceToothWork(tw);
                if (bridgeModificationNeeded)
                {
                    // Marks every tooth of the bridge as old work before the connectors are
                    // recomputed.
                    updatedBridge.ReplaceToothWork(tw);
                    foreach (ToothWork bridgeTw in updatedBridge)
                    {
                        bridgeTw.IsOldWork = true;
                    }
                    BridgeHelper.ProceedConnectorsInBridge(updatedBridge);
                }
                tw.IsOldWork = toothWasNotOldWork;
            }
            else
            {
                _workingCopy.AddToothWork(tw);
            }

            // Die descriptions are kept only in MultiDie mode.
            if (CurrentProductionMode == ProductionModes.MultiDie)
            {
                // Die descriptions follow the selected tooth only; teeth rewritten above are not
                // passed here.
                AddOrUpdateDieDescription(tw);
            }

            // The view receives only the teeth touched by this selection, not the whole treatment.
            _treatmentView.SetToothWorkList(affectedTeeth);
            _treatmentView.BothJawsHasReconstructions = _workingCopy.WorkInBothJaw();
            SuggestWorkFlowStep(_treatmentView);

            SetLastUsedMaterial(tw.Material);
            // Remembers a textual material parameter only when its value differs from the
            // default's short name; parameters without a default are skipped.
            foreach (ValuedAbstractMaterialParameter matParam in tw.MaterialParameterList)
            {
                if (matParam is ValuedTextualMaterialParameter)
                {
                    ValuedTextualMaterialParameter textualParam = matParam as ValuedTextualMaterialParameter;
                    if (textualParam.DefaultValue != null && !textualParam.ValueString.Equals(textualParam.DefaultValue.ShortName))
                        SetLastUsedMaterialParameterValue(tw.Material, textualParam.MaterialProperty, (TextualMaterialParameterValue)textualParam.Value);
                }
            }
            // Launching is enabled only when nothing is left unsaved after this change.
            CanClickLaunchButton = !TreatmentHasUnsavedChanges();
        }

        /// <summary>
        /// Colour of values that come from unsaved or unknown client defaults. It is read from
        /// configuration on each access and falls back to pink when the key is absent.
        /// </summary>
        public static System.Windows.Media.Color CLIENT_NEW_DEFAULT_COLOR
        {
            get
            {
                Color color = Colors.Pink;
                ConfigBase.ColorParams.TryGetColor("ToothWorkParams.ClientNewDefaultColor", ref color);
                return color;
            }
        }

        /// <summary>
        /// Colour of values that match a stored client default. Falls back to yellow when the
        /// configuration key is absent.
        /// </summary>
        public static System.Windows.Media.Color CLIENT_DEFAULT_COLOR
        {
            get
            {
                Color color = Colors.Yellow;
                ConfigBase.ColorParams.TryGetColor("ToothWorkParams.ClientDefaultColor", ref color);
                return color;
            }
        }

        /// <summary>
        /// Falls back to RGB (207, 229, 253) when the configuration key is absent; it is read anew
        /// on each access, like the other two colours.
        /// </summary>
        public static System.Windows.Media.Color CLIENT_TEXT_TEMP_COLOR
        {
            get
            {
                Color color = Color.FromRgb(207, 229, 253);
                ConfigBase.ColorParams.TryGetColor("ToothWorkParams.ClientTextTempColor", ref color);
                return color;
            }
        }

        #region ToothWorkDialog


        /// <summary>
        /// Resolves the work definition for the work type and material. If there is none, it
        /// returns an empty resolver and leaves defaultValue as the caller passed it.
        /// </summary>
        public ParamValueHighlightColorResolver GetColorResolver(NumericWorkTypeParameter param,
            WorkType wt, Material mat, Practice p, ref double? defaultValue)
        {
            WorkDefinition wd = wt.GetWorkDefinition(mat);
            if (wd == null)
                return new ParamValueHighlightColorResolver();

            return GetColorResolver(param, wd, p, ref defaultValue);        
        }

        /// <summary>
        /// Builds the colour map for a numeric parameter. The factory value is transparent, a
        /// stored client default is yellow, an unsaved client default is pink, and any other value
        /// is pink. For example, with factory 0.5, stored 0.6 and unsaved 0.7, the map holds 0.5,
        /// 0.6 and 0.7, and defaultValue ends as 0.7 unless an uncommitted change overrides it.
        /// </summary>
        public ParamValueHighlightColorResolver GetColorResolver(NumericWorkTypeParameter wdParam,
            WorkDefinition wd, Practice practice, ref double? defaultValue)
        {
            // Stored custom definitions are loaded once for each work definition and cached for
            // the practice asked for; a call for another practice loads them anew.
            UsePersistedCWDCacheOf(practice);
            if (!_persistedCWDCache.ContainsKey(wd))
            {
                // Only the first lookup for a work definition goes to the data layer; later calls
                // read the cached entry, including a null result.
                _persistedCWDCache[wd] = DentalDB.DataAccess.DAOFactory.CustomWorkDefinitionDAO.GetCustomWorkDefinition(wd.WorkType.ShortName, wd.Material.ShortName, practice);
            }
            CustomWorkDefinition persisted = _persistedCWDCache[wd];
            CustomWorkDefinition notPersisted = GetCustomDefinition(practice, wd.WorkType, wd.Material);

            ParamValueHighlightColorResolver res = new ParamValueHighlightColorResolver();
            res.ColorForUnknown = CLIENT_NEW_DEFAULT_COLOR;
            // Added first, so that a custom value equal to the factory value never gets a
            // highlight colour.
            res.AddPair(wdParam.Value, Colors.Transparent);

            defaultValue = wdParam.Value;

            /* Check the persisted value first, then the unpersisted value, since the last one can overwrite this one!*/
            if (persisted != null)
            {
                AToothWorkParameter tp = CustomWorkDefinition.FindNumericParameter(wdParam.ShortName,
                    persisted.ParamList);
                // A stored value is used only when the parameter is visible to the user, differs
                // from the factory value and lies within MinValue..MaxValue; otherwise the factory
                // default stands.
                if (tp != null && !WorkTypeParameterHelperClass.IsHiddenFromUser(wdParam) && !tp.Value.Equals(wdParam.Value))
                {
                    double? val = (double?)tp.Value;
                    if (val != null && wdParam.MinValue <= val && val <= wdParam.MaxValue)
                    {
                        res.AddPair(tp.Value, CLIENT_DEFAULT_COLOR);
                        defaultValue = val;
                    }
                }
            }

            // The unsaved definition is applied after the stored one, so its value wins as the
            // default. It is not subject to the visibility or range checks.
            if (notPersisted != null)
            {
                AToothWorkParameter tp = CustomWorkDefinition.FindNumericParameter(wdParam.ShortName,
                    notPersisted.ParamList);

                if (tp != null)
                {
                    if (!tp.Value.Equals(wdParam.Value))
                    {
                        // If the unsaved value equals the stored one, the yellow entry is kept;
                        // the value still becomes the default.
                        if (!res.ContainsKey(tp.Value))
                            res.AddPair(tp.Value, CLIENT_NEW_DEFAULT_COLOR);
                        defaultValue = (double?)tp.Value;
                    }
                    else
                        defaultValue = (double?)tp.Value; 
                }
            }

            // Uncommitted default changes are keyed as "WorkType$$Material$$Parameter", built from
            // short names; such an entry overrides every earlier default.
            string key = wd.WorkType.ShortName + "$$"
                        + wd.Material.ShortName + "$$"
                        + wdParam.ShortName;
            if (GetUncommittedDefaultClientChanges(practice).ContainsKey(key))
            {
                defaultValue = GetUncommittedDefaultClientChanges(practice)[key];
            }

            return res;
        }

        /// <summary>
        /// Same lookup as the numeric overload: without a work definition, it returns an empty
        /// resolver and leaves defaultValue untouched.
        /// </summary>
        public ParamValueHighlightColorResolver GetColorResolver(NumericEnumWorkTypeParameter param, WorkType wt, Material mat, Practice p, ref double? defaultValue)
        {
            WorkDefinition wd = wt.GetWorkDefinition(mat);
            if (wd == null)
                return new ParamValueHighlightColorResolver();

            return GetColorResolver(param, wd, p, ref defaultValue);
        }

        /// <summary>
        /// Mirrors the numeric version for enumerated parameters. Here the factory value is taken
        /// from wdParam.Value.Value, and a stored value counts only if FromDouble maps it to an
        /// entry instead of checking a range.
        /// </summary>
        public ParamValueHighlightColorResolver GetColorResolver(NumericEnumWorkTypeParameter wdParam, WorkDefinition wd, Practice practice, ref double? defaultValue)
        {
            UsePersistedCWDCacheOf(practice);
            if (!_persistedCWDCache.ContainsKey(wd))
            {
                _persistedCWDCache[wd] = DentalDB.DataAccess.DAOFactory.CustomWorkDefinitionDAO.GetCustomWorkDefinition(wd.WorkType.ShortName, wd.Material.ShortName, practice);
            }
            CustomWorkDefinition persisted = _persistedCWDCache[wd];
            CustomWorkDefinition notPersisted = GetCustomDefinition(practice, wd.WorkType, wd.Material);

            ParamValueHighlightColorResolver res = new ParamValueHighlightColorResolver();
            res.ColorForUnknown = CLIENT_NEW_DEFAULT_COLOR;
            res.AddPair(wdParam.Value.Value, Colors.Transparent);
            defaultValue = wdParam.Value.Value;

            /* Check the persisted value first, then the unpersisted value, since the last one can overwrite this one!*/
            if (persisted != null)
            {
                AToothWorkParameter tp = CustomWorkDefinition.FindNumericParameter(wdParam.ShortName, persisted.ParamList);
                if (tp != null && !WorkTypeParameterHelperClass.IsHiddenFromUser(wdParam) && !tp.Value.Equals(wdParam.Value.Value))
                {
                    double? val = (double?)tp.Value;
                    // FromDouble returning null means the stored number matches no entry of the
                    // enumeration, so it is ignored and the factory value remains the default.
                    if (val != null && wdParam.FromDouble(val.Value) != null)
                    {
                        res.AddPair(tp.Value, CLIENT_DEFAULT_COLOR);
                        defaultValue = val;
                    }
                }
            }

            // As in the numeric version, the unsaved definition overrides the stored one and is
            // not filtered by visibility or entry checks.
            if (notPersisted != null)
            {
                AToothWorkParameter tp = CustomWorkDefinition.FindNumericParameter(wdParam.ShortName, notPersisted.ParamList);

                if (tp != null)
                {
                    if (!tp.Value.Equals(wdParam.Value))
                    {
                        if (!res.ContainsKey(tp.Value))
                            res.AddPair(tp.Value, CLIENT_NEW_DEFAULT_COLOR);
                        defaultValue = (double?)tp.Value;
                    }
                    else
                        defaultValue = (double?)tp.Value; 
                }
            }

            // Same key format as the numeric version, so uncommitted changes for both parameter
            // kinds share one lookup.
            string key = wd.WorkType.ShortName + "$$"
                        + wd.Material.ShortName + "$$"
                        + wdParam.ShortName;
            if (GetUncommittedDefaultClientChanges(practice).ContainsKey(key))
            {
                defaultValue = GetUncommittedDefaultClientChanges(practice)[key];
            }

            return res;
        }

        #endregion


        /// <summary>
        /// Resolves the work definition for tooth work parameters and delegates to the overload
        /// that takes it. If there is none, it returns an empty resolver and leaves defaultValue
        /// unchanged.
        /// </summary>
        public ParamValueHighlightColorResolver GetColorResolver(NumericToothWorkParameter param,
            WorkType wt, Material mat, Practice practice, ref double? defaultValue)
        {
            WorkDefinition wd = wt.GetWorkDefinition(mat);
            if (wd == null)
                return new ParamValueHighlightColorResolver();

            return GetColorResolver(param, wd, practice, ref defaultValue);
        }

        #endregion
    }
}
