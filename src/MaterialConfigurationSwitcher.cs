/*
 * Moves a treatment onto another work-parameter database and adapts its tooth works, bridges,
 * treatment parameters and job custom info fields to what that database defines. The public entry
 * point gets the target parameters, builds a DAO factory from them, and then walks each tooth
 * work. A tooth with a known work type and material has its parameters reconciled. A tooth with an
 * unknown material is grouped so the user can choose a replacement, and a tooth with an unknown
 * work type is dropped. Adjustments are appended to one shared StringBuilder, which is written to
 * a log file in the project folder at the end and summed up in a notice.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using DentalConfig;
using DentalDB.Base.WorkParameters.DAO;
using DentalDB.Base.WorkParameters.Model;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.Base.WorkParameters.Model.Treatment;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.MaterialParameters;
using DentalDB.DataAccess.Model.Treatment.Parameters;
using DentalDB.DataAccess.Model.Treatment.TreatmentParameters;
using DentalDB.DentalObjects.Model.Treatment;
using DentalDB.DentalObjects.Model.Treatment.Parameters.Dependent;
using DentalDB.DentalObjects.Utils;
using DentalDB.Views;
using solverenScanManager;

namespace DentalDB
{
    /// <summary>
    /// Holds per-switch state in its two fields: the DAO factory for the target database and the
    /// running change report. The private helpers read both, so they only work when called from
    /// within a switch.
    /// </summary>
    public class MaterialConfigurationSwitcher
    {
        /// <summary>
        /// Assigned at the start of each switch from the target work parameters. The material
        /// query, the treatment parameter update and the custom info field update all read it, so
        /// it must be set before any of them runs.
        /// </summary>
        private DAOFactory _daoFactory;
        /// <summary>
        /// Running report of the current switch. It is cleared at the start of a switch and then
        /// filled by the main loop and by nearly every helper. The material dialog also receives
        /// it. At the end it is written to the log file, and its length decides whether a notice is
        /// shown.
        /// </summary>
        private StringBuilder _errorString = new StringBuilder();

        /// <summary>
        /// Validate if the tooth work that belong to the treatment has the material and the work set of the work params db 
        /// used by the treatment that will be used after material configuration switch.
        /// </summary>
        /// <param name="treatment">The current treatment.</param>
        /// <param name="multidieIdConverter">A new IDieConverter if the treatment is a Multidie treatment</param>
        /// <returns>The new work params if the switch was successful otherwise null.</returns>
        public WorkParamsInfo SwitchMaterialConfiguration(Treatment treatment, IDieIdToDieDisplayIdConverter multidieIdConverter)
        {
            // The selection control starts from the treatment's current work parameters. If it
            // returns null, the overload below returns null and the treatment is left unchanged.
            WorkParamsInfo newWorkParamsInfo = WorkParamsSelectionControl.SelectWorkParams(treatment.WorkParamsInfo);
            return SwitchMaterialConfiguration(treatment, multidieIdConverter, newWorkParamsInfo);
        }

        /// <summary>
        /// Validate if the tooth work that belong to the treatment has the material and the work set of the work params db 
        /// used by the treatment that will be used after material configuration switch.
        /// </summary>
        /// <param name="treatment">The current treatment.</param>
        /// <param name="multidieIdConverter">A new IDieConverter if the treatment is a Multidie treatment</param>
        /// <param name="workParamsInfoToUse">The workparams that shall be used after the switch.</param>
        /// <returns>The new work params if the switch was successful otherwise null.</returns>
        public WorkParamsInfo SwitchMaterialConfiguration(Treatment treatment, IDieIdToDieDisplayIdConverter multidieIdConverter, WorkParamsInfo workParamsInfoToUse)
        {
            // A null target means there is nothing to switch to, so the method falls through to
            // the final null return.
            if (workParamsInfoToUse != null)
            {
                // The switch runs only when the treatment has no work parameters yet or their hash
                // differs from the target's. With an equal hash nothing is touched and null is
                // returned, the same result as a cancel.
                if (treatment.WorkParamsInfo == null ||
                    treatment.WorkParamsInfo.Hash != workParamsInfoToUse.Hash)
                {

                    // Both checks only show a notice and never stop the switch. Each one needs its
                    // application setting enabled and at least one matching file directly in the
                    // project folder.
                    if (Config.ApplicationSettings.NotifyUserWhenConstructionDataExistsBeforeMaterialConfigurationSwitch &&
                        ExistConstructionInfoFile(treatment))
                    {
                        ShowInformation("DentalDB.MaterialConfiguration.ConstructionInfoExist");
                    }

                    if (Config.ApplicationSettings.NotifyUserWhenScenesExistsBeforeMaterialConfigurationSwitch &&
                        ExistSceneFile(treatment))
                    {
                        ShowInformation("DentalDB.MaterialConfiguration.SceneExist");
                    }

                    // From here on, every work type, material, treatment parameter and custom
                    // field lookup resolves against the target database, not the treatment's
                    // current one.
                    _daoFactory = DAOFactory.CreateFromWorkParams(workParamsInfoToUse);
                    ToothWorkMaterialGroupController controller = new ToothWorkMaterialGroupController(_daoFactory);
                    // A die id converter is handed to the controller only for multi-die
                    // treatments. Otherwise it gets null.
                    controller.DieIdConverter = treatment.IsMultiDieTreatment ? multidieIdConverter : null;
                    // Cleared so that lines from an earlier switch run on this same instance do
                    // not end up in this switch's log.
                    _errorString.Clear();

                    // Save actual bridge configuration
                    IList<ToothBridge> bridgesBeforeMaterialChange = treatment.GetBridgesInTreatment();

                    // If the factory has no work type DAO, the treatment is left unmodified and
                    // null is returned. Any construction or scene notices have already been shown
                    // by then, and the factory field has already been replaced.
                    var workTypeDao = _daoFactory.WorkTypeDAO;
                    if (workTypeDao != null)
                    {
                        // save actual treatment state
                        IList<ToothWork> toothWorkListBeforeMaterialChange = CloneToothWorkList(treatment);

                        // The material and work types removed from the WorkParams.DB. We only search for material and worktypes once for 
                        // all tooth works in the treatment.
                        IList<ToothWork> toothWorkToRemove = new List<ToothWork>();
                        // Teeth with an unknown work type are only collected here and removed
                        // after the loop. This keeps treatment.ToothList from being modified while
                        // it is being enumerated.
                        foreach (ToothWork toothWork in treatment.ToothList)
                        {
                            // A processing header is written for each tooth before its checks, so
                            // the lines that follow in the report sit under that tooth.
                            _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture("DentalDB.MaterialConfiguration.Processing",
                                toothWork.GetToothIdLocalized(), toothWork.WorkTypeString, toothWork.MaterialString));

                            // The work type is looked up by the tooth's stored work type string.
                            // Null means the target database does not define that work type at
                            // all.
                            WorkType workType = workTypeDao.GetItem(toothWork.WorkTypeString);

                            if (workType != null)
                            {
                                // The material is looked up within the found work type. A null
                                // definition means the work type exists but not in combination
                                // with this material.
                                WorkDefinition workDefinition = workType.GetWorkDefinition(toothWork.MaterialString);

                                if (workDefinition != null)
                                {
                                    // These teeth are updated right away, before the user has been
                                    // asked anything. That is why the clone taken above is needed
                                    // to undo a cancelled switch.
                                    _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture("DentalDB.MaterialConfiguration.UpdatingRestoration"));
                                    // The material is ok, so we update the parameters of the tooth.
                                    UpdateToothWork(workDefinition, toothWork);
                                }
                                else
                                {
                                    // The tooth is handed to the controller instead of being
                                    // changed here. Its replacement material is only known after
                                    // the user answers the query further down.
                                    _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture("DentalDB.MaterialConfiguration.MaterialMissing", toothWork.MaterialString, toothWork.WorkTypeString, toothWork.GetToothIdLocalized()));
                                    // we don't have the material in the db, so we have to ask which material to replace it with.
                                    controller.Add(toothWork);
                                }
                            }
                            else
                            {
                                // This tooth is queued for removal after the material query. If
                                // the user cancels, it is never removed, because removal happens
                                // only past the cancel return.
                                _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture("DentalDB.MaterialConfiguration.WorkTypeMissing", toothWork.WorkTypeString, toothWork.GetToothIdLocalized()));
                                // Restoration type is missing...so we throw it away
                                toothWorkToRemove.Add(toothWork);
                            }
                        }


                        // Groups are built once, after every tooth with a missing material has
                        // been added, so the user is asked per group rather than per tooth.
                        controller.BuildGroups();

                        // The user is asked only when at least one tooth lacks its material.
                        // Otherwise the switch goes ahead without any dialog.
                        if (controller.MaterialGroupList.Count > 0)
                        {
                            // The dialog gets both the old and the new work parameter info, the
                            // target factory and the shared report. The replacements it settles on
                            // are read back from each group's WorkDefinitionToUse.
                            if (!QueryChangeMaterial(treatment.WorkParamsInfo, workParamsInfoToUse, controller))
                            {
                                // Cancelling replaces the treatment's tooth works with the clones
                                // taken before the loop. This undoes the parameter changes already
                                // made to the teeth whose material was found.
                                ResetToothWorkList(treatment, toothWorkListBeforeMaterialChange);
                                // The treatment's WorkParamsInfo has not been replaced yet at this
                                // point, so after the reset the treatment stays fully on the old
                                // database.
                                return null;
                            }

                            foreach (ToothWorkMaterialGroup materialGroup in controller.MaterialGroupList)
                            {
                                foreach (ToothWork toothWork in materialGroup.ToothList)
                                {
                                    // Every tooth in a group gets the same chosen definition.
                                    var def = materialGroup.WorkDefinitionToUse;
                                    // The material is assigned before the reconciliation call, so
                                    // the material parameters updated next belong to the
                                    // replacement material.
                                    toothWork.Material = def.Material;
                                    _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture("DentalDB.MaterialConfiguration.MaterialReplaced", toothWork.GetToothIdLocalized(), materialGroup.MaterialShortName, def.Material.ShortName));
                                    // The same reconciliation as for teeth whose material was
                                    // found, but run against the definition the user chose.
                                    UpdateToothWork(def, toothWork);
                                }
                            }
                        }
                        foreach (ToothWork toothWorkWrong in toothWorkToRemove)
                        {
                            // Removal is keyed by tooth id, so it targets the tooth's entry in the
                            // treatment, not the ToothWork object itself.
                            treatment.RemoveToothWork(toothWorkWrong.ToothId);
                            // The tooth id is parsed as an integer for the display number. A tooth
                            // id that is not a whole number makes int.Parse throw a
                            // FormatException at this point.
                            _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture("DentalDB.MaterialConfiguration.RecoTypeNotExist", DentalConfig.I18nProvider.GetToothNumberForDisplay(int.Parse(toothWorkWrong.ToothId)), toothWorkWrong.WorkTypeString));
                        }

                        // The old info is kept only for the log header, where a null value is
                        // written as a no-entry text.
                        WorkParamsInfo oldWorkParamsInfo = treatment.WorkParamsInfo;
                        treatment.WorkParamsInfo = workParamsInfoToUse;
                        // Runs after the new info is assigned, so whatever it derives comes from
                        // the target database.
                        treatment.UpdateWorkParams();

                        
                        // Make sure that the treatment has the correct bridges configured
                        CheckToothBridges(treatment, bridgesBeforeMaterialChange);
                        
                        // Treatment-level parameters and custom info fields are rebuilt last, from
                        // the same target factory. Their own additions and removals go into the
                        // same report.
                        UpdateTreatmentParameters(treatment);
                        UpdateJobCustomInfoField(treatment);

                        // A processing line is appended for each tooth, so this condition holds
                        // whenever the treatment has at least one tooth work. A log is then
                        // written even if no value actually changed.
                        if (_errorString.Length > 1)
                        {
                            // The result is null when the project folder does not exist. In that
                            // case no file is written.
                            string logFileName = CreateLogFile(treatment, workParamsInfoToUse, oldWorkParamsInfo);

                            // The notice text is built separately from the report. It holds a
                            // fixed headline and, when a log exists, a line naming the log file.
                            var errorMsg = new StringBuilder();
                            errorMsg.AppendLine(ConfigBase.Translation["DentalDB.MaterialConfiguration.DifferentParameter"]);
                            if (!string.IsNullOrEmpty(logFileName))
                                errorMsg.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture("DentalDB.MaterialConfiguration.DifferentParameter.Details", logFileName));
                            // This setting only controls the notice. The log file has already been
                            // written regardless of it.
                            if (Config.ApplicationSettings.NotifyUserWhenMaterialConfigurationAdjustWasRequired)
                                ShowInformation(errorMsg.ToString());
                        }
                        // Success hands the caller the target info, which the treatment now also
                        // carries.
                        return workParamsInfoToUse;
                    }
                }
            }
            // Reached when the target is null, the hash is unchanged, or the factory has no work
            // type DAO. In every one of these cases the tooth works are left as they were.
            return null;
        }


        /// <summary>
        /// Shows an information notice (a translation key or a ready text). Kept apart so that the
        /// switch itself loads the WPF assemblies only when it shows something.
        /// </summary>
        private static void ShowInformation(string messageOrKey)
        {
            DentalGUIHelper.SolverenNotification.Show(messageOrKey, "Information", MessageBoxImage.Information, true);
        }

        /// <summary>
        /// Asks the user for the replacement materials (see ShowInformation on why it is kept apart).
        /// </summary>
        private bool QueryChangeMaterial(WorkParamsInfo oldInfo, WorkParamsInfo newInfo, ToothWorkMaterialGroupController controller)
        {
            // Passes the target factory, so replacement choices come from the new database. It
            // also passes the shared report builder, so the dialog works on the same report as the
            // switch.
            return ToothWorkChangeMaterialControl.QueryChangeMaterial(_daoFactory, oldInfo, newInfo, controller, _errorString);
        }

        /// <summary>
        /// Check if the treatment has any tooth bridges which are removed or changed by the material switch.
        /// </summary>
        /// <param name="treatment">The treatment</param>
        /// <param name="bridgesBeforeMaterialChange">List of bridges before the material switch</param>
        private void CheckToothBridges(Treatment treatment, IList<ToothBridge> bridgesBeforeMaterialChange)
        {
            // Remove the tooth bridge association if the respective materials or restorations don't match anymore
            IEnumerable<ToothBridge> changedBridges = BridgeHelper.UpdateAndValidateBridges(treatment, bridgesBeforeMaterialChange);

            // Only bridges reported as changed trigger a report entry. If none changed, nothing is
            // logged.
            if (changedBridges.Any())
            {
                // The old text lists only the changed bridges. The new text below lists every
                // bridge the treatment has after the update. For example, one dissolved bridge
                // among three gives one old line and two new lines.
                string oldBridgeString = String.Join(Environment.NewLine, changedBridges.Select(bridge => bridge.GetBridgeIdLocalized(false)));
                IList<ToothBridge> bridgesAfterMaterialChange = treatment.GetBridgesInTreatment();
                string newBridgeString = String.Join(Environment.NewLine, bridgesAfterMaterialChange.Select(bridge => bridge.GetBridgeIdLocalized(false)));
                _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                    "DentalDB.MaterialConfiguration.ToothBridgeChanged", oldBridgeString, newBridgeString));
            }
        }

        /// <summary>
        /// Validate and update the given tooth work.
        /// </summary>
        /// <param name="workDefinition"> The work definition that shall be used to update the tooth work.</param>
        /// <param name="tooth">The tooth to work on. The tooth work items will be updated according the work definition.</param>
        private void UpdateToothWork(WorkDefinition workDefinition, ToothWork tooth)
        {
            // Removals are collected and applied after the loop, because tooth.Items is being
            // enumerated here.
            IList<NumericToothWorkParameter> numericToothParamToRemove = new List<NumericToothWorkParameter>();
            IList<TextualToothWorkParameter> textualToothParamToRemove = new List<TextualToothWorkParameter>();

            // All three definition lists are fetched once per tooth. Each serves two jobs:
            // matching the tooth's existing items, and adding the items the tooth is missing.
            IList<NumericWorkTypeParameter> numericParams = workDefinition.GetNumericParams(false);
            IList<NumericEnumWorkTypeParameter> numericEnumParams = workDefinition.GetNumericEnumParams(false);
            IList<TextualWorkTypeParameter> textualParams = workDefinition.GetTextualParams(false);

            // Items that are neither numeric nor textual tooth parameters match no branch and are
            // left untouched.
            foreach (var toothParam in tooth.Items)
            {
                if (toothParam is NumericToothWorkParameter)
                {
                    // A numeric tooth parameter can stand for either a plain numeric definition or
                    // a numeric-enum definition. Both list checks below have to fail before it is
                    // removed.
                    NumericToothWorkParameter numericParam = (NumericToothWorkParameter)toothParam;
                    // The restoration does not have the numeric param, so it has to be removed
                    if (!UpdateNumericParameter(tooth.GetToothIdLocalized(), numericParams, numericParam) && !UpdateNumericEnumParameter(tooth.GetToothIdLocalized(), numericEnumParams, numericParam))
                    {
                        // The plain numeric list is checked first. If a short name appeared in
                        // both lists, the enum check would be skipped by the short-circuit &&.
                        numericToothParamToRemove.Add(numericParam);
                    }
                }
                else if (toothParam is TextualToothWorkParameter)
                {
                    TextualToothWorkParameter toothParameter = (TextualToothWorkParameter)toothParam;
                    // Matching is by short name only, and the first definition with that name is
                    // used.
                    var textParam = textualParams.FirstOrDefault(p => p.ShortName == toothParameter.ShortName);
                    if (textParam == null)
                    {
                        // the parameter that is not existing in the new work params anymore is the parameter which will be shown in the 2D button
                        if (toothParameter.ShortName == "DieDescription")
                        {
                            continue;
                        }
                        // Any other textual item with no definition in the new database is
                        // dropped, together with its dependent parameters.
                        textualToothParamToRemove.Add(toothParameter);
                    }
                    else
                    {
                        // The item exists in both databases. Its value and its whole dependent
                        // tree are checked against the new definition.
                        UpdateTextualDependentParameter(textParam, toothParameter, tooth.ToothId);
                    }
                }
            }

            // Steps run in a fixed order: remove obsolete items, add missing ones with default
            // values, then reconcile the material parameters.
            RemoveToothWorkParameters(tooth, numericToothParamToRemove, textualToothParamToRemove);

            // Check numeric params which are not in the tooth (missing parameters in the restoration))
            AddToothWorkParameters(tooth, numericParams, numericEnumParams, textualParams);


            // The material parameters come from the definition's material. For a replaced material
            // this is the one the user chose, which was assigned to the tooth just before.
            UpdateMaterialParameter(tooth.GetToothIdLocalized(), workDefinition.Material.MaterialParameters, tooth.MaterialParameterList);
        }

        /// <summary>
        /// Add the given tooth work parameters not existing in the tooth work (if the tooth has not alredy one).
        /// </summary>
        /// <param name="tooth">The tooth work</param>
        /// <param name="numericParams">The numeric tooth work parameter</param>
        /// <param name="numericEnumParams">The numericEnum tooth work parameter</param>
        /// <param name="textualParams">The textual tooth work parameter</param>
        private void AddToothWorkParameters(ToothWork tooth, IList<NumericWorkTypeParameter> numericParams, IList<NumericEnumWorkTypeParameter> numericEnumParams, IList<TextualWorkTypeParameter> textualParams)
        {
            string toothId = tooth.GetToothIdLocalized();
            foreach (NumericWorkTypeParameter param in numericParams)
            {
                // Contains compares short names across every item kind. A definition is therefore
                // not added when any item, numeric or textual, already uses its short name.
                if (!Contains(tooth.Items, param.ShortName))
                {
                    _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                        "DentalDB.MaterialConfiguration.NumericAdd", toothId, param.ShortName, param.Value.Value));

                    // A missing numeric parameter starts at the definition's value, and that same
                    // value appears in the report.
                    tooth.AddItem(new NumericToothWorkParameter
                    {
                        ParameterString = param.ShortName,
                        Value = param.Value
                    });
                }
            }

            foreach (NumericEnumWorkTypeParameter param in numericEnumParams)
            {
                if (!Contains(tooth.Items, param.ShortName))
                {
                    _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                        "DentalDB.MaterialConfiguration.NumericEnumAdd", toothId, param.ShortName, param.Value.Keyword, param.Value.Value));

                    // A numeric-enum definition becomes a plain numeric tooth item that holds the
                    // enum's number. The keyword appears only in the report. For example, an entry
                    // with keyword Medium and value 2 stores 2.
                    tooth.AddItem(new NumericToothWorkParameter()
                    {
                        ParameterString = param.ShortName,
                        Value = param.Value.Value
                    });

                }
            }


            foreach (TextualWorkTypeParameter param in textualParams)
            {
                if (!Contains(tooth.Items, param.ShortName))
                {
                    _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                        "DentalDB.MaterialConfiguration.TextualAdd", toothId, param.ShortName, param.Value.ShortName));

                    // A missing textual parameter starts at the definition's value. Its dependent
                    // tree is then built from defaults for that value.
                    TextualToothWorkParameter newParam = new TextualToothWorkParameter
                    {
                        ParameterString = param.ShortName,
                        Value = param.Value,
                    };
                    tooth.AddItem(newParam);

                    // Dependents are collected into a separate list and assigned once after the
                    // loop, in depth-first order with each parent before its children.
                    List<TextualDependentToothWorkParameter> depParamList = new List<TextualDependentToothWorkParameter>();
                    foreach (DependentTextualParameter depParam in param.Parameter.DependentParameterList)
                    {
                        BuildDependentParameterListWithDefaults(tooth.GetToothIdLocalized(), newParam, depParam, param.Value, depParamList);
                    }
                    newParam.DependentParameterList = depParamList;
                }
            }
        }

        /// <summary>
        /// Remove the given tooth work parameters form the tooth work.
        /// </summary>
        /// <param name="tooth">The tooth from the tooth work.</param>
        /// <param name="numericList">The numeric tooth work parameter</param>
        /// <param name="textualList">The textual tooth work parameter</param>
        private void RemoveToothWorkParameters(ToothWork tooth, IList<NumericToothWorkParameter> numericList, IList<TextualToothWorkParameter> textualList)
        {
            // The localized tooth id is computed once and reused in every report line for this
            // tooth.
            string toothId = tooth.GetToothIdLocalized();

            foreach (NumericToothWorkParameter param in numericList)
            {
                tooth.Items.Remove(param);
                // The item is removed first and reported after. The report records its last value,
                // cast to double for numeric items.
                _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                    "DentalDB.MaterialConfiguration.NumericRemove", toothId, param.ShortName, (double)param.Value));
            }

            foreach (TextualToothWorkParameter param in textualList)
            {
                tooth.Items.Remove(param);
                _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                    "DentalDB.MaterialConfiguration.TextualRemove", toothId, param.ShortName, param.ValueString));
                // The dependents leave along with their textual parent. Each one is listed in the
                // report so its lost value is still recorded.
                IList<TextualDependentToothWorkParameter> depParams = param.DependentParameterList;
                if (depParams != null && depParams.Any())
                {
                    _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                            "DentalDB.MaterialConfiguration.TextualRemoveDependent", toothId, param.ShortName));
                    foreach (TextualDependentToothWorkParameter dependentParam in depParams)
                    {
                        _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                            "DentalDB.MaterialConfiguration.TextualParameter.DependentParamInfo", dependentParam.DependentParameterString,
                            dependentParam.DependentParamValueString));
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan with ordinal string equality on ShortName. It returns true on the first
        /// match and false for an empty list.
        /// </summary>
        private bool Contains(IList<AToothWorkParameter> listToSearch, string shortName)
        {
            foreach (AToothWorkParameter param in listToSearch)
            {
                if (shortName == param.ShortName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as a definition with the same short name is found, whether or not
        /// the value changed. False tells the caller to try the numeric-enum list next and then
        /// remove the item.
        /// </summary>
        private bool UpdateNumericParameter(string toothId, IList<NumericWorkTypeParameter> listToSearch, NumericToothWorkParameter param)
        {
            foreach (NumericWorkTypeParameter workParam in listToSearch)
            {
                if (param.ShortName == workParam.ShortName)
                {
                    // The hidden check comes before range clamping. A hidden parameter is set to
                    // the definition's value even when its current value lies inside the range.
                    if (workParam.IsHiddenFromUser())
                    {
                        // Replace the numeric parameter by default value of the new WorkParams, if the current value isn't the default.
                        if ((double)param.Value != workParam.Value)
                        {
                            _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                                "DentalDB.MaterialConfiguration.NumericParameter.HiddenReplaced", toothId, param.ShortName, param.Value,
                                workParam.Value));
                            param.Value = workParam.Value;
                        }
                    }
                    else if ((double)param.Value > workParam.MaxValue)
                    {
                        _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                            "DentalDB.MaterialConfiguration.NumericMaxValueExceeded", toothId, param.ShortName, (double)param.Value, workParam.MaxValue));
                        param.Value = workParam.MaxValue;
                    }
                    else if ((double)param.Value < workParam.MinValue)
                    {
                        _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                            "DentalDB.MaterialConfiguration.NumericBelowMinValue", toothId, param.ShortName, (double)param.Value, workParam.MinValue));
                        param.Value = workParam.MinValue;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the short name matches a numeric-enum definition, and false otherwise.
        /// The caller then removes the item.
        /// </summary>
        private bool UpdateNumericEnumParameter(string toothId, IList<NumericEnumWorkTypeParameter> listToSearch, NumericToothWorkParameter param)
        {
            foreach (NumericEnumWorkTypeParameter workParam in listToSearch)
            {
                if (param.ShortName == workParam.ShortName)
                {
                    // For a hidden parameter the value is forced to the definition's value. The
                    // report line is written whether or not the value actually changed.
                    if (workParam.IsHiddenFromUser())
                    {
                        if ((double)param.Value != workParam.Value.Value)
                        {
                            param.Value = workParam.Value.Value;
                        }
                        _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                                "DentalDB.MaterialConfiguration.NumericEnumParameter.HiddenReplaced", toothId, param.ShortName, param.Value,
                                workParam.Value.Value, workParam.Value.Keyword));
                    }
                    else
                    {
                        // FromDouble maps the stored number to one of the enum's entries. Null
                        // means the number is not an entry of the new enum.
                        var newValue = workParam.FromDouble((double)param.Value);
                        if (newValue == null)
                        {
                            // The fallback comes from the parameter's DefaultValueObject, not from
                            // the work type's value used for hidden parameters above.
                            DoubleEnumValue defaultValue = workParam.Parameter.DefaultValueObject;
                            param.Value = defaultValue.Value;
                            _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                                "DentalDB.MaterialConfiguration.NumericEnumDefault", toothId, param.ShortName, (double)param.Value, defaultValue.Keyword,
                                defaultValue.Value));
                        }
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the dependent list of a textual parameter that exists in both databases.
        /// Dependents still valid keep their values, new ones get defaults, and the rest are
        /// dropped and reported.
        /// </summary>
        private void UpdateTextualDependentParameter(TextualWorkTypeParameter textParam, TextualToothWorkParameter toothParam, string toothId)
        {
            List<TextualDependentToothWorkParameter> depParamList = new List<TextualDependentToothWorkParameter>();
            IList<DependentTextualParameter> dependentParams = textParam.Parameter.DependentParameterList;
            IList<TextualDependentToothWorkParameter> toothDependentParams = toothParam.DependentParameterList;

            // When the new definition has no dependents at all, each existing dependent is
            // reported as removed and the method returns early.
            if ((dependentParams == null || !dependentParams.Any()))
            {
                if (toothDependentParams != null && toothDependentParams.Any())
                {
                    foreach (TextualDependentToothWorkParameter tDep in toothDependentParams)
                    {
                        _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture("DentalDB.MaterialConfiguration.DependentParameterRemoved", tDep.ShortName, tDep.DependentParamValueString, toothParam.ShortName, toothId));
                    }
                }
                return;
            }

            // A hidden parameter does not keep its old dependents. It is rebuilt entirely from the
            // definition's value and its defaults.
            bool isHidden = textParam.IsHiddenFromUser();

            // Taken as a tree, so that the recursive update further down can walk each existing
            // dependent together with its own children.
            IEnumerable<DependentToothParameterTree> depParamTreeList = toothParam.GetDependentParametersAsTree();
            if (isHidden)
            {
                // With an empty tree list, every dependent of the definition counts as new in the
                // query below and is built from defaults.
                depParamTreeList = new List<DependentToothParameterTree>();
            }
            
            // This query is lazy. It yields the definition's dependents whose short name is not a
            // root node of the tooth's existing tree.
            IEnumerable<DependentTextualParameter> dependentParams2Add =
                textParam.Parameter.DependentParameterList.Where(p => !depParamTreeList.Any(t => t.Node.ShortName == p.ShortName));

            List<TextualDependentToothWorkParameter> remDepParams = new List<TextualDependentToothWorkParameter>();

            // The current value string is looked up in the new definition. Null means the value no
            // longer exists there.
            ParamTextValue toothValue = textParam.FindValueById(toothParam.ValueString);
            if (isHidden)
            {
                // The existing dependents are snapshotted so they can all be reported. Under a
                // hidden parameter none of them is kept.
                remDepParams = new List<TextualDependentToothWorkParameter>(toothParam.DependentParameterList);
                // If the hidden value is the same, then no dependent param exist and nothing has to be done.
                if (toothParam.ValueString != textParam.Value.ShortName)
                {
                    // The tooth value is switched to the definition's value before any dependents
                    // are built. The new dependents then hang off that value.
                    toothValue = textParam.Value;
                    _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture("DentalDB.MaterialConfiguration.TextualParameter.HiddenReplaced",
                        toothId, textParam.ShortName, toothParam.ValueString, textParam.Value.ShortName));
                    toothParam.Value = toothValue;
                }
                _errorString.AppendLine(
                    ConfigBase.Translation.StringFormatInvariantCulture(
                        "DentalDB.MaterialConfiguration.TextualParameter.HiddenDependentRemoved", toothId,
                        textParam.ShortName));

                foreach (TextualDependentToothWorkParameter param in remDepParams)
                {
                    _errorString.AppendLine(
                        ConfigBase.Translation.StringFormatInvariantCulture(
                            "DentalDB.MaterialConfiguration.TextualParameter.HiddenDependentParam", param.DependentParameterString,
                            param.DependentParamValueString));
                }
            }

            // try to find the defined value of the textual paramter in the new parameter configuration.
            if (toothValue != null)
            {
                // Update all dependent parameter we know
                foreach (DependentToothParameterTree tree in depParamTreeList)
                {
                    // Each existing root dependent is looked up by short name in the new
                    // definition.
                    DependentTextualParameter depParam = textParam.FindDependentParamById(tree.Node.ShortName);
                    if (depParam == null)
                    {
                        _errorString.AppendLine(
                            ConfigBase.Translation.StringFormatInvariantCulture(
                                "DentalDB.MaterialConfiguration.DependentTextualRemove",
                                toothId, tree.Node.ShortName, tree.Node.DependentParamValueString));
                        // An unknown dependent is not added to the new list, so it and its subtree
                        // disappear when the list is assigned.
                        remDepParams.Add(tree.Node);
                    }
                    else
                    {
                        // A known dependent keeps its value if the new definition still allows it
                        // under the parent value. Its subtree is checked recursively.
                        CheckAndUpdateDependentParameter(toothId, toothParam, depParam, toothValue, tree, depParamList);
                    }
                }


                // add all new parameter we don't know
                foreach (DependentTextualParameter depParam in dependentParams2Add)
                {
                    // Dependents that exist only in the new definition get their first allowed
                    // value, and their children are filled in the same way.
                    BuildDependentParameterListWithDefaults(toothId, toothParam, depParam, toothValue, depParamList);
                }
            }
            else
            {
                // When the current value does not exist in the new definition, the parameter falls
                // back to the definition's value. Its old dependent tree is discarded and rebuilt
                // from defaults.
                toothValue = textParam.Value;
                toothParam.Value = toothValue;
                _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                    "DentalDB.MaterialConfiguration.TextualDefault", toothId, toothParam.ShortName, toothParam.ValueString, toothValue.ShortName));

                foreach (DependentTextualParameter depParam in textParam.Parameter.DependentParameterList)
                {
                    BuildDependentParameterListWithDefaults(toothId, toothParam, depParam, toothValue, depParamList);
                }
            }

            // add the dependent param list as new dependent param list
            toothParam.DependentParameterList = depParamList;
        }

        /// <summary>
        /// The value argument is the parent's value: a textual parameter value at the root, and a
        /// dependent value deeper down. It determines which values and which children the dependent
        /// may have.
        /// </summary>
        private void CheckAndUpdateDependentParameter(string toothId, TextualToothWorkParameter baseParam, DependentTextualParameter rootDepParam,
            object value, DependentToothParameterTree tree, List<TextualDependentToothWorkParameter> depParamList)
        {
            // Try to get the value which is equal to the tree node dependent param value string.
            IEnumerable<DependentParamTextValue> depValueList = rootDepParam.GetDependentValuesFromObject(value);
            // When the definition allows no values under this parent value, the node and its whole
            // subtree are dropped. Both are reported.
            if (depValueList != null && depValueList.Any())
            {
                // The existing value is kept when it is still one of the allowed values.
                DependentParamTextValue depValue =
                    depValueList
                        .FirstOrDefault(v => v.ShortName == tree.Node.DependentParamValueString);
                bool dependentParamNotExist = depValue == null;
                if (dependentParamNotExist)
                {
                    // If no value is found update the value of the dependent param with the first one in the list.
                    depValue = depValueList.FirstOrDefault();
                    _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                        "DentalDB.MaterialConfiguration.DependentTextualDefault", toothId, tree.Node.DependentParameterString,
                        tree.Node.DependentParamValueString, depValue.ShortName));

                    // The old children are printed only for the report, since their values may no
                    // longer fit the replaced parent value.
                    StringBuilder sb = new StringBuilder();
                    foreach (DependentToothParameterTree t in tree.Children)
                    {
                        sb.AppendLine(t.GetTreeAsString());
                    }
                    if (sb.Length > 0)
                    {
                        _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                            "DentalDB.MaterialConfiguration.DependentTextualNoValue", toothId, rootDepParam.UniqueId, value, sb.ToString()));
                    }
                }

                // Add parameter to new parameter list
                depParamList.Add(new TextualDependentToothWorkParameter(baseParam, tree.Node.DependentParameterString, depValue.ShortName));

                // Get all children from the param
                IEnumerable<DependentTextualParameter> depChildList = rootDepParam.GetDependentParametersFromObject(value);
                // When the value was replaced, every child of the new value is added from
                // defaults. When it was kept, only children missing from the existing tree are
                // added.
                IEnumerable<DependentTextualParameter> depChildList2Add =
                    (dependentParamNotExist
                        ? depChildList
                        : depChildList
                            .Where(p => !tree.ContainsChild(p.ShortName)));
                // Add new params
                foreach (DependentTextualParameter depParamChild in depChildList2Add)
                {
                    // New children take their defaults relative to this node's resolved value, not
                    // the root value.
                    BuildDependentParameterListWithDefaults(toothId, baseParam, depParamChild, depValue, depParamList);
                }


                // Update all children.
                // Check all children
                foreach (DependentToothParameterTree childTree in tree.Children)
                {
                    // Existing children are matched by short name against the children the
                    // definition allows under the resolved value.
                    DependentTextualParameter depParamChild =
                        depChildList.FirstOrDefault(p => p.ShortName == childTree.Node.ShortName);
                    if (depParamChild != null)
                    {
                        // The recursion passes this node's value down as the parent value of the
                        // child, and it appends to the same flat list.
                        CheckAndUpdateDependentParameter(toothId, baseParam, depParamChild, depValue, childTree, depParamList);
                    }
                    else
                    {
                        // A child the definition no longer allows is reported with its whole
                        // subtree and left out of the new list.
                        _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                            "DentalDB.MaterialConfiguration.DependentTextualRemove",
                            toothId, childTree.Node.DependentParameterString, childTree.Node.DependentParamValueString));
                        _errorString.AppendLine(childTree.GetTreeAsString());
                    }
                }
            }
            else
            {
                _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                    "DentalDB.MaterialConfiguration.DependentTextualRemove",
                    toothId, tree.Node.DependentParameterString, tree.Node.DependentParamValueString));
                _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                    "DentalDB.MaterialConfiguration.DependentTextualNoValue", toothId, rootDepParam.UniqueId, value, tree.GetTreeAsString()));
            }
        }

        /// <summary>
        /// Adds a dependent with its first allowed value, then recurses into the children allowed
        /// under that value. For example, a dependent allowing the values x and y is added as x,
        /// followed by its children under x.
        /// </summary>
        private void BuildDependentParameterListWithDefaults(string toothId, TextualToothWorkParameter baseParam,
            DependentTextualParameter depParam, object baseValue, List<TextualDependentToothWorkParameter> depParamList)
        {
            IEnumerable<DependentParamTextValue> values = depParam.GetDependentValuesFromObject(baseValue);
            // With no allowed values, nothing is added for this dependent and its children are not
            // visited.
            if (values.Any())
            {
                DependentParamTextValue dependentValue = values.FirstOrDefault();
                depParamList.Add(new TextualDependentToothWorkParameter(baseParam,
                    depParam.UniqueId, dependentValue.ShortName));
                _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                    "DentalDB.MaterialConfiguration.DependentTextualAdd", toothId, depParam.UniqueId, dependentValue.ShortName));

                IEnumerable<DependentTextualParameter> depParamChildList =
                    depParam.GetDependentParametersFromObject(baseValue);
                // A null child list simply ends this branch of the recursion.
                if (depParamChildList != null)
                {
                    foreach (DependentTextualParameter depParamChild in depParamChildList)
                    {
                        BuildDependentParameterListWithDefaults(toothId, baseParam, depParamChild, dependentValue, depParamList);
                    }
                }
            }
        }

        /// <summary>
        /// Runs in two passes. The first brings each material parameter of the new material onto
        /// the tooth, and the second removes tooth parameters the new material does not define.
        /// </summary>
        private void UpdateMaterialParameter(string toothId, IList<MaterialParameter> workMaterialParams,
            IList<ValuedAbstractMaterialParameter> toothMaterialParams)
        {
            foreach (MaterialParameter workParam in workMaterialParams)
            {
                ValuedAbstractMaterialParameter toothParam = toothMaterialParams.FirstOrDefault(p => p.ShortName == workParam.ShortName);
                // An existing textual parameter is re-pointed to the new material. It keeps its
                // value string when that value is still valid.
                if (toothParam is ValuedTextualMaterialParameter)
                {
                    ValuedTextualMaterialParameter toothTxtParam = toothParam as ValuedTextualMaterialParameter;
                    toothTxtParam.ParameterId.MaterialString = workParam.Material.ShortName;
                    TextualMaterialParameterValue value = workParam.FindValueById(toothTxtParam.ValueString);
                    // A value string the new material does not know is replaced by the parameter's
                    // default value, and the change is reported.
                    if (value == null)
                    {
                        _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture("DentalDB.MaterialConfiguration.MaterialDefault", toothId, toothTxtParam.ShortName, toothTxtParam.ValueString, workParam.DefaultValue.ShortName));
                        toothTxtParam.ValueString = workParam.DefaultValue.ShortName;
                    }
                }
                else
                {
                    // When there is no textual entry with this name, a new one is created and set
                    // to its default value and default value string.
                    ValuedTextualMaterialParameter valuedParam = new ValuedTextualMaterialParameter(workParam);
                    valuedParam.Value = valuedParam.DefaultValue;
                    valuedParam.ValueString = valuedParam.DefaultValue.ShortName;
                    toothMaterialParams.Add(valuedParam);
                    _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture("DentalDB.MaterialConfiguration.MaterialAdd", toothId, valuedParam.ShortName, valuedParam.ValueString));
                }
            }
            // Removals are collected first and applied after the scan, because toothMaterialParams
            // is being enumerated.
            IList<ValuedAbstractMaterialParameter> removeParams = new List<ValuedAbstractMaterialParameter>();
            foreach (var toothParam in toothMaterialParams)
            {
                if (!workMaterialParams.Any(p => p.ShortName == toothParam.ShortName))
                {
                    removeParams.Add(toothParam);
                }
            }
            foreach (var removeParam in removeParams)
            {
                // Only textual entries produce a report line. Other removed entries are dropped
                // without one.
                if (removeParam is ValuedTextualMaterialParameter)
                {
                    _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture("DentalDB.MaterialConfiguration.MaterialRemove", 
                        toothId, removeParam.ShortName , (removeParam as ValuedTextualMaterialParameter).ValueString));
                }
                toothMaterialParams.Remove(removeParam);
            }
        }

        /// <summary>
        /// Replaces the treatment parameters by the ones of the new work parameters, keeping existing values.
        /// </summary>
        /// <param name="treatment">The treatment.</param>
        private void UpdateTreatmentParameters(Treatment treatment)
        {
            // The treatment list is fully replaced, so its order afterwards follows the DAO's item
            // order.
            IList<TextualTreatmentParameter> treatmentParamList = _daoFactory.TreatmentParameterDAO.GetItems();
            // A copy is taken before the Clear below. The lazy removedParams query reads this copy
            // when it is enumerated at the end, so it still sees the old entries.
            List<ValuedTextualTreatmentParameter> oldParams = new List<ValuedTextualTreatmentParameter>(treatment.TreatmentParameterList);
            IEnumerable<ValuedTextualTreatmentParameter> removedParams =
                oldParams.Where(tParam => !treatmentParamList.Any(p => p.ShortName == tParam.ShortName));

            treatment.TreatmentParameterList.Clear();
            foreach (TextualTreatmentParameter newParam in treatmentParamList)
            {
                // New parameters default to a separate both-jaws value when the treatment has work
                // in both jaws. A missing default leaves the value string null.
                TextualTreatmentParameterValue defaultValue = treatment.WorkInBothJaw() ? newParam.DefaultValueOnBothJaws : newParam.DefaultValue;
                string valueString = defaultValue == null ? null : defaultValue.ShortName;
                // Old entries are matched by ParameterString against the new parameter's short
                // name.
                ValuedTextualTreatmentParameter oldParam = oldParams.FirstOrDefault(tp => tp.ParameterString == newParam.ShortName);
                if (oldParam == null)
                {
                    _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                        "DentalDB.MaterialConfiguration.ProjectParameter.Added", newParam.ShortName, valueString));
                }
                else
                {
                    // The old value string is kept either way. A value the new parameter does not
                    // define is only reported.
                    TextualTreatmentParameterValue oldValue = newParam.GetValueByKeyword(oldParam.ValueString);
                    if (oldValue == null)
                    {
                        _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                            "DentalDB.MaterialConfiguration.ProjectParameter.ValueMissing", newParam.ShortName, oldParam.ValueString));
                    }
                    valueString = oldParam.ValueString;
                }
                treatment.TreatmentParameterList.Add(new ValuedTextualTreatmentParameter
                {
                    Parameter = newParam,
                    ValueString = valueString
                });
            }

            // Reports parameters that existed on the treatment but are absent from the new
            // database. Those parameters were already dropped by the Clear.
            foreach (ValuedTextualTreatmentParameter removedParam in removedParams)
            {
                _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                    "DentalDB.MaterialConfiguration.ProjectParameter.Removed", removedParam.ShortName, removedParam.ValueString));
            }
        }

        /// <summary>
        /// Replaces the job custom info fields by the ones of the new work parameters, keeping existing values.
        /// </summary>
        /// <param name="treatment">The treatment.</param>
        private void UpdateJobCustomInfoField(Treatment treatment)
        {
            // Works like the treatment parameter update: the field list is copied, rebuilt in the
            // DAO's order, and the removed fields are reported from the copy.
            IList<JobCustomInfoField> jobCustomInfoFields = _daoFactory.JobCustomInfoFieldDAO.GetItems();
            List<ValuedJobCustomInfoField> oldFields = new List<ValuedJobCustomInfoField>(treatment.CustomInfoFieldList);
            IEnumerable<ValuedJobCustomInfoField> removedFields =
                oldFields.Where(tParam => !jobCustomInfoFields.Any(jf => jf.ShortName == tParam.FieldId));

            treatment.CustomInfoFieldList.Clear();
            foreach (JobCustomInfoField newCustomInfoField in jobCustomInfoFields)
            {
                string value = null;
                // Old fields are matched by FieldId. A field that is new to the treatment starts
                // with a null value.
                ValuedJobCustomInfoField oldField = oldFields.FirstOrDefault(tp => tp.FieldId == newCustomInfoField.ShortName);
                if (oldField == null)
                {
                    _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                        "DentalDB.MaterialConfiguration.JobCustomInfoField.Added", newCustomInfoField.ShortName));
                }
                else
                {
                    value = oldField.Value;
                }
                treatment.CustomInfoFieldList.Add(new ValuedJobCustomInfoField
                {
                    Field = newCustomInfoField,
                    Value = value
                });
            }

            foreach (ValuedJobCustomInfoField removedField in removedFields)
            {
                _errorString.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture(
                    "DentalDB.MaterialConfiguration.JobCustomInfoField.Removed", removedField.FieldId, removedField.Value));
            }
        }


        /// <summary>
        /// Creates the log file.
        /// </summary>
        /// <param name="treatment">The treatment.</param>
        /// <param name="newWorkParams">The new work parameters.</param>
        /// <param name="oldWorkParams">The old work parameters.</param>
        private string CreateLogFile(Treatment treatment, WorkParamsInfo newWorkParams, WorkParamsInfo oldWorkParams)
        {
            // No project folder means no log. The caller then leaves the log file name out of its
            // notice.
            if (!ExistProjectPath(treatment))
            {
                return null;
            }
            // The name combines the project id with a local timestamp to the second, in the form
            // projectId_materialconfig_switch_yyyyMMdd_HHmmss.log.
            string logName = String.Format("{0}_materialconfig_switch_{1}.log", treatment.GetProjectId(),
                DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture));
            string filePath = Path.Combine(treatment.GetProjectAbsolutePath(), logName);
            StringBuilder sb = new StringBuilder();
            // An old info of null, meaning the treatment had no work parameters before, is written
            // as the translated no-entry text.
            sb.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture("DentalDB.MaterialConfiguration.OldWorkParamsDB.Hash",
                oldWorkParams == null ? ConfigBase.Translation["DentalDB.MaterialConfiguration.NoEntry"] : oldWorkParams.Hash));
            sb.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture("DentalDB.MaterialConfiguration.OldWorkParamsDB.FileName",
                oldWorkParams == null ? ConfigBase.Translation["DentalDB.MaterialConfiguration.NoEntry"] : oldWorkParams.ToUriString()));
            sb.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture("DentalDB.MaterialConfiguration.NewWorkParamsDB.Hash",
                newWorkParams.Hash));
            sb.AppendLine(ConfigBase.Translation.StringFormatInvariantCulture("DentalDB.MaterialConfiguration.NewWorkParamsDB.FileName",
                newWorkParams.ToUriString()));
            // Both writes append, so the header and the report end up in one file, header first.
            File.AppendAllText(filePath, sb.ToString());
            File.AppendAllText(filePath, _errorString.ToString());

            // Only the bare file name is returned, not the full path. That name is what the notice
            // shows.
            return logName;
        }


        private bool ExistProjectPath(Treatment treatment)
        {
            string path = treatment.GetProjectAbsolutePath();
            return Directory.Exists(path);
        }

        private bool ExistConstructionInfoFile(Treatment treatment)
        {
            return ExistFile(treatment, "*.constructionInfo");
        }

        private bool ExistSceneFile(Treatment treatment)
        {
            return ExistFile(treatment, "*.dentalCad");
        }

        /// <summary>
        /// Searches only the top level of the project folder for the pattern. A missing folder
        /// counts as no match.
        /// </summary>
        private bool ExistFile(Treatment treatment, string searchPattern)
        {
            string path = treatment.GetProjectAbsolutePath();
            if (!Directory.Exists(path))
            {
                return false;
            }
            string[] files = Directory.GetFiles(path, searchPattern);
            return (files.Length > 0);
        }


        /// <summary>
        /// This method is quick and dirty and does a deep copy on a treatment model.
        /// The Problem is that some stuff is still shared and needs to be refactored like the material model.
        /// </summary>
        private IList<ToothWork> CloneToothWorkList(Treatment treatment)
        {
            // Each tooth work is cloned before any of them is modified, so the list reflects the
            // state before the switch.
            IList<ToothWork> newList = new List<ToothWork>();
            foreach (var toothWork in treatment.ToothList)
            {
                newList.Add((ToothWork)toothWork.Clone());
            }
            return newList;
        }

        private void ResetToothWorkList(Treatment treatment, IList<ToothWork> toothWorkList)
        {
            // Restores the clones in their original order in place of the current tooth works.
            treatment.ClearToothWorkList();
            foreach (var toothWork in toothWorkList)
            {
                treatment.AddToothWork(toothWork);
            }
        }
    }
}
