/*
 * Tracks practice-specific custom work definitions and pending default-value edits, and builds
 * highlight color resolvers that mark parameter values as the base default, a saved practice
 * default or a new one. The GetColorResolver overloads compare the work definition's base value
 * with a persisted custom definition (read through a per-practice cache), the in-memory custom
 * definition held in _customDefinitions and, for text parameters, the project cache and
 * uncommitted edits. The NotifyToothWorkForm methods record edits per practice under
 * "workType$$material$$param" keys. The getters expose those edits only in Normal production mode.
 * SaveCustomDefinitions prunes and persists every held definition, then clears the definition map,
 * the persisted cache and the numeric and textual edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.Parameters;
using DentalDB.ToothWorkSelection.Controllers;
using DentalDB.DentalObjects.Controllers;
using DentalDB.Views.Interfaces;
using DentalDB.Import.Common;
using DentalDB.DentalObjects;
using DentalDB.Base.WorkParameters.Model;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.ToothWorkSelection.Views;
using System.Windows.Media;
using DentalDB.DentalObjects.Model.Treatment.Parameters.Dependent;
using DentalConfig.FileFilters;

namespace DentalDB.Controllers
{
    /// <summary>
    /// controller class that bind the treatment view to the data
    /// </summary>

    public partial class TreatmentController : AbstractController, IToothWorkSelectionController, ITreatmentPresenter, IJobCustomInfoFieldHistoryProvider, IFilterCustomFunctionHandlerFactory
    {

        /// <summary>
        /// The cache of persisted definitions holds those of one practice; a call for another
        /// practice empties it first.
        /// </summary>
        private void UsePersistedCWDCacheOf(Practice practice)
        {
            // The static Equals accepts a null on either side, so the first call (with no practice
            // cached yet) also clears. The cache is keyed by WorkDefinition alone, so entries from
            // another practice must go.
            if (!Equals(_persistedCWDCachePractice, practice))
            {
                _persistedCWDCache.Clear();
                _persistedCWDCachePractice = practice;
            }
        }

        /// <summary>
        /// Numeric resolver: the base value maps to transparent. A persisted practice default gets
        /// CLIENT_DEFAULT_COLOR when the parameter currently holds it and it differs from base. An
        /// in-memory client value gets CLIENT_NEW_DEFAULT_COLOR when the current value is neither
        /// that value nor base. Unlisted values also show CLIENT_NEW_DEFAULT_COLOR. defaultValue is
        /// set to the parameter's current value only when a matching work-type parameter is found.
        /// </summary>
        public ParamValueHighlightColorResolver GetColorResolver(NumericToothWorkParameter param, WorkDefinition wd, Practice practice, ref double? defaultValue)
        {
            UsePersistedCWDCacheOf(practice);
            // A null DAO result is stored too, so ContainsKey is true afterwards and a definition
            // without a persisted custom entry is not queried again for the same practice.
            if (!_persistedCWDCache.ContainsKey(wd))
            {
                _persistedCWDCache[wd] = DAOFactory.CustomWorkDefinitionDAO.GetCustomWorkDefinition(wd.WorkType.ShortName, wd.Material.ShortName, practice);
            }

            CustomWorkDefinition workDefCustom = _persistedCWDCache[wd];
            // Unlike workDefCustom, which comes from storage, this comes from _customDefinitions
            // and can hold edits not yet saved.
            CustomWorkDefinition workDefClient = GetCustomDefinition(practice, wd.WorkType, wd.Material);

            ParamValueHighlightColorResolver cr = new ParamValueHighlightColorResolver();
            cr.ColorForUnknown = CLIENT_NEW_DEFAULT_COLOR;


            NumericWorkTypeParameter wdParam;
            // SingleOrDefault throws if more than one numeric parameter shares the short name; no
            // match falls through to the numeric-enum parameters.
            if ((wdParam = wd.GetNumericParams(false).SingleOrDefault(p => p.ShortName.Equals((param as AToothWorkParameter).ShortName))) != null)
            {
                cr.AddPair(wdParam.Value, Colors.Transparent);
                defaultValue = (double?)(param as AToothWorkParameter).Value;

                if (workDefCustom != null)
                {
                    AToothWorkParameter workCustom = CustomWorkDefinition.FindNumericParameter(wdParam.ShortName, workDefCustom.ParamList);
                    // Hidden parameters never get the saved-default color. Example: base 0.5,
                    // persisted 0.7, current 0.7 gives {0.5: transparent, 0.7:
                    // CLIENT_DEFAULT_COLOR}; with current 0.6 no pair is added.
                    if (workCustom != null && !wdParam.IsHiddenFromUser())
                        if (workCustom.Value.Equals((double?)(param as AToothWorkParameter).Value))
                        {
                            double? wdParamValue = wdParam.Value;
                            if (!wdParamValue.Equals(workCustom.Value))
                            {
                                cr.AddPair(workCustom.Value, CLIENT_DEFAULT_COLOR);
                            }
                        }
                }


                if (workDefClient != null)
                {
                    AToothWorkParameter workClient = CustomWorkDefinition.FindNumericParameter(wdParam.ShortName, workDefClient.ParamList);
                    // Example: base 0.5, client value 0.8, current 0.6 adds 0.8 with
                    // CLIENT_NEW_DEFAULT_COLOR. With current 0.5 (equal to base) or 0.8 (equal to
                    // client) nothing is added.
                    if (workClient != null && !workClient.Value.Equals((double?)(param as AToothWorkParameter).Value))
                    {
                        if (!wdParam.Value.Equals((double?)(param as AToothWorkParameter).Value))
                        {
                            cr.AddPair(workClient.Value, CLIENT_NEW_DEFAULT_COLOR);
                        }
                    }
                }
            }
            else
            {
                // Mirrors the numeric branch for enum parameters, unwrapping the nullable base
                // value with .Value, which throws if it is null. If neither list has the name, the
                // resolver has no pairs and defaultValue is untouched.
                IList<NumericEnumWorkTypeParameter> wdParamEnums = wd.GetNumericEnumParams(false);
                NumericEnumWorkTypeParameter wdEnumParam;
                if ((wdEnumParam = wdParamEnums.SingleOrDefault(p => p.ShortName.Equals((param as AToothWorkParameter).ShortName))) != null)
                {
                    cr.AddPair(wdEnumParam.Value.Value, Colors.Transparent);
                    defaultValue = (double?)(param as AToothWorkParameter).Value;

                    if (workDefCustom != null)
                    {
                        AToothWorkParameter workCustom = CustomWorkDefinition.FindNumericParameter(wdEnumParam.ShortName, workDefCustom.ParamList);
                        if (workCustom != null && !wdEnumParam.IsHiddenFromUser())
                            if (workCustom.Value.Equals((double?)(param as AToothWorkParameter).Value))
                            {
                                double wdEnumParamValue = wdEnumParam.Value.Value;
                                if (!wdEnumParamValue.Equals(workCustom.Value))
                                {
                                    cr.AddPair(workCustom.Value, CLIENT_DEFAULT_COLOR);
                                }
                            }
                    }

                    if (workDefClient != null)
                    {
                        AToothWorkParameter workClient = CustomWorkDefinition.FindNumericParameter(wdEnumParam.ShortName, workDefClient.ParamList);
                        if (workClient != null && !workClient.Value.Equals((double?)(param as AToothWorkParameter).Value))
                        {
                            if (!wdEnumParam.Value.Value.Equals((double?)(param as AToothWorkParameter).Value))
                            {
                                cr.AddPair(workClient.Value, CLIENT_NEW_DEFAULT_COLOR);
                            }
                        }
                    }
                }

            }
            return cr;
        }

        /// <summary>
        /// With no work definition for this work type and material, an empty resolver is returned
        /// and defaultValue keeps the caller's value.
        /// </summary>
        public ParamValueHighlightColorResolver GetColorResolver(TextualWorkTypeParameter param, WorkType wt, Material mat, Practice p, ref ParamTextValue defaultValue)
        {
            WorkDefinition wd = wt.GetWorkDefinition(mat);
            if (wd == null)
                return new ParamValueHighlightColorResolver();          // empty resolver

            return GetColorResolver(param, wd, p, ref defaultValue);
        }

        /// <summary>
        /// defaultValue starts as the base value. For parameters flagged
        /// UseLastSelectedValueAsDefaultInProject, only a project-cache hit can replace it and
        /// practice values are ignored. Otherwise a differing client value takes over, and an
        /// uncommitted edit for the same key wins over both.
        /// </summary>
        public ParamValueHighlightColorResolver GetColorResolver(TextualWorkTypeParameter wdParam, WorkDefinition wd, Practice p, ref ParamTextValue defaultValue)
        {
            CustomWorkDefinition workClient = GetCustomDefinition(p, wd.WorkType, wd.Material);

            ParamValueHighlightColorResolver cr = new ParamValueHighlightColorResolver();
            cr.ColorForUnknown = CLIENT_TEXT_TEMP_COLOR;

            cr.AddPair(wdParam.Value, Colors.Transparent);
            defaultValue = wdParam.Value;

            TextualParameter textualParam = wdParam.Parameter;
            if (textualParam != null && textualParam.UseLastSelectedValueAsDefaultInProject)
            {
                ParamTextValue cachedTextualParamValue = null;
                if (_projectTextualParameterCache.TryGetValue(textualParam, out cachedTextualParamValue))
                {
                    defaultValue = cachedTextualParamValue;
                }
            }
            else
            {
                if (workClient != null)
                {
                    AToothWorkParameter workClientParam = CustomWorkDefinition.FindTextualParameter(wdParam.ShortName, workClient.ParamList);
                    if (workClientParam != null)
                        if (!workClientParam.Value.Equals(wdParam.Value))
                            if (!cr.ContainsKey(workClientParam.Value))
                            {
                                cr.AddPair(workClientParam.Value, CLIENT_TEXT_TEMP_COLOR);
                                defaultValue = workClientParam.Value as ParamTextValue;
                            }
                }


                // Must match the key built in NotifyToothWorkFormTextual. Outside Normal mode the
                // getter returns an empty dictionary, so no override happens there.
                String key = wd.WorkType.ShortName + "$$" + wd.Material.ShortName + "$$" + wdParam.ShortName;
                if (GetUncommittedDefaultClientChangesTextual(p).ContainsKey(key))
                {
                    defaultValue = GetUncommittedDefaultClientChangesTextual(p)[key];
                }
            }


            return cr;
        }

        /// <summary>
        /// Same resolution as the work-type overload: no work definition yields an empty resolver
        /// and an unchanged defaultValue.
        /// </summary>
        public ParamValueHighlightColorResolver GetColorResolver(TextualToothWorkParameter param, WorkType wt, Material mat, Practice p, ref ParamTextValue defaultValue)
        {
            WorkDefinition wd = wt.GetWorkDefinition(mat);
            if (wd == null)
                return new ParamValueHighlightColorResolver();          // empty resolver

            return GetColorResolver(param, wd, p, ref defaultValue);
        }

        /// <summary>
        /// Tooth-level textual resolver. Unlike the work-type version, defaultValue is the tooth
        /// parameter's current value, and a current value differing from base is colored as
        /// temporary. Uncommitted edits are not consulted here.
        /// </summary>
        public ParamValueHighlightColorResolver GetColorResolver(TextualToothWorkParameter param, WorkDefinition wd, Practice p, ref ParamTextValue defaultValue)
        {
            CustomWorkDefinition workClient = GetCustomDefinition(p, wd.WorkType, wd.Material);
            // The work-type parameter is matched by its TextualParameter rather than by short
            // name.
            TextualWorkTypeParameter wdParam = wd.GetTextualParams(false).SingleOrDefault(wdParam2 => wdParam2.Parameter.Equals(param.TextParameter));
            ParamValueHighlightColorResolver cr = new ParamValueHighlightColorResolver();
            cr.ColorForUnknown = CLIENT_TEXT_TEMP_COLOR;

            cr.AddPair(wdParam.Value, Colors.Transparent);
            defaultValue = (ParamTextValue)(param as AToothWorkParameter).Value;
            if (!wdParam.Value.Equals((param as AToothWorkParameter).Value))
            {
                cr.AddPair((param as AToothWorkParameter).Value, CLIENT_TEXT_TEMP_COLOR);
            }

            TextualParameter textualParam = param.TextParameter;
            // The client value is added only when the current value differs from both it and the
            // base value. Parameters that use the project's last selection skip this step.
            if (textualParam == null || !textualParam.UseLastSelectedValueAsDefaultInProject)
            {
                if (workClient != null)
                {
                    AToothWorkParameter workClientParam = CustomWorkDefinition.FindTextualParameter(textualParam, workClient.ParamList);
                    if (workClientParam != null)
                        if (!workClientParam.Value.Equals((param as AToothWorkParameter).Value))
                            if (!wdParam.Value.Equals((param as AToothWorkParameter).Value))
                                cr.AddPair(workClientParam.Value, CLIENT_TEXT_TEMP_COLOR);
                }
            }
            return cr;
        }

        /// <summary>
        /// Key is laboratory$$practice$$workType$$material. A null practice or a missing entry
        /// returns null, and callers treat that as "no client definition".
        /// </summary>
        public CustomWorkDefinition GetCustomDefinition(Practice p, WorkType wt, Material m)
        {
            if (p == null)
                return null;
            // This key is built from ShortName, while UpdateCustomDefinition uses
            // cwd.WorkTypeString and MaterialString. A stored definition is found here only when
            // those strings equal the short names.
            String key = p.Laboratory.LaboratoryId + "$$" + p.PracticeId + "$$" + wt.ShortName + "$$" + m.ShortName;
            if (_customDefinitions.ContainsKey(key))
                return _customDefinitions[key];

            return null;
        }

        /// <summary>
        /// Inserts or replaces the practice's definition; a null practice is ignored. Entries stay
        /// in memory until SaveCustomDefinitions persists and clears them.
        /// </summary>
        public void UpdateCustomDefinition(Practice p, CustomWorkDefinition cwd)
        {
            if (p == null)
                return;
            String key = p.Laboratory.LaboratoryId + "$$" + p.PracticeId + "$$" + cwd.WorkTypeString + "$$" + cwd.MaterialString;
            if (_customDefinitions.ContainsKey(key))
                _customDefinitions[key] = cwd;
            else
                _customDefinitions.Add(key, cwd);
        }

        /// <summary>
        /// Each definition is trimmed before saving, so only meaningful overrides are persisted. A
        /// numeric parameter is dropped when its base parameter is hidden or has the same value,
        /// and also whenever its name matches a numeric-enum parameter.
        /// </summary>
        private void SaveCustomDefinitions()
        {
            foreach (CustomWorkDefinition workDef in _customDefinitions.Values)
            {
                // Removals are collected first because removing inside the loop would change
                // ParamList while it is being enumerated.
                List<NumericToothWorkParameter> markedForRemoval = new List<NumericToothWorkParameter>();
                WorkDefinition wdEntry = workDef.WorkDefinitionEntry;
                IList<NumericWorkTypeParameter> wdEntryParams = wdEntry.GetNumericParams(false);
                IList<NumericEnumWorkTypeParameter> wdEntryParamEnums = wdEntry.GetNumericEnumParams(false);
                foreach (AToothWorkParameter param in workDef.ParamList)
                {
                    if (param is NumericToothWorkParameter)
                    {
                        NumericToothWorkParameter cwdNumParam = param as NumericToothWorkParameter;
                        NumericWorkTypeParameter wdEntryParam;
                        if ((wdEntryParam = wdEntryParams.FirstOrDefault(p => p.ShortName == cwdNumParam.ShortName)) != null)
                        {
                            // Example: base 1.0 and custom 1.0 is dropped, because storing it
                            // would duplicate the base default.
                            if (wdEntryParam.IsHiddenFromUser() || wdEntryParam.Value.Equals(cwdNumParam.Value))
                            {
                                markedForRemoval.Add(cwdNumParam);
                            }
                        }
                        NumericEnumWorkTypeParameter wdEntryParamEnum;
                        if ((wdEntryParamEnum = wdEntryParamEnums.FirstOrDefault(p => p.ShortName == cwdNumParam.ShortName)) != null)
                        {
                            markedForRemoval.Add(cwdNumParam);
                        }
                    }
                }

                foreach (NumericToothWorkParameter markedForRemovalParam in markedForRemoval)
                {
                    workDef.ParamList.Remove(markedForRemovalParam);
                }

                // Definitions are saved one at a time. If Save throws, the clears below are not
                // reached and all pending state stays in memory.
                DAOFactory.CustomWorkDefinitionDAO.Save(workDef);
            }
            // Dependent-textual edits and the project textual cache are not cleared here and
            // persist across saves.
            _customDefinitions.Clear();
            _persistedCWDCache.Clear();
            _uncommittedChangesTextual.Clear();
            _uncommittedChangesNumeric.Clear();
        }


        /// <summary>
        /// Edits are recorded whatever the production mode; only the getters filter by mode. A
        /// later edit to the same key overwrites the earlier one.
        /// </summary>
        protected internal void NotifyToothWorkForm(Practice client, WorkType workType, Material material, string numParamShortName, double newValue, double defaultValue)
        {
            if (!_uncommittedChangesNumeric.ContainsKey(client))
            {
                _uncommittedChangesNumeric[client] = new Dictionary<String, double>();
            }
            _uncommittedChangesNumeric[client][workType.ShortName + "$$" + material.ShortName + "$$" + numParamShortName] = newValue;
        }

        /// <summary>
        /// Outside Normal mode, canceling leaves pending changes in place. Only numeric and
        /// textual changes are dropped; dependent-textual changes and the project cache remain.
        /// </summary>
        public void NotifyChangesCanceled(Practice client)
        {
            if (CurrentProductionMode != ProductionModes.Normal)
            {
                return;
            }
            // Removing a practice that has no entries is harmless, because Dictionary.Remove just
            // returns false.
            _uncommittedChangesTextual.Remove(client);
            _uncommittedChangesNumeric.Remove(client);
        }

        /// <summary>
        /// The practice is found among those with numeric edits by PracticeId. A practice with only
        /// textual edits, or none, yields a new empty dictionary.
        /// </summary>
        public IDictionary<string, double> GetUncommittedDefaultClientChanges(int clientId)
        {
            if (CurrentProductionMode != ProductionModes.Normal)
            {
                return new Dictionary<string, double>();
            }
            Practice practice = _uncommittedChangesNumeric.Keys.FirstOrDefault(c => c.PracticeId.Equals(clientId));
            if (practice == null)
            {
                return new Dictionary<string, double>();
            }
            return GetUncommittedDefaultClientChanges(practice);
        }

        /// <summary>
        /// Returns the stored dictionary itself, so caller changes alter the pending edits; the
        /// empty results are new objects each call.
        /// </summary>
        public IDictionary<string, double> GetUncommittedDefaultClientChanges(Practice client)
        {
            if (CurrentProductionMode != ProductionModes.Normal)
            {
                return new Dictionary<string, double>();
            }
            if (_uncommittedChangesNumeric.ContainsKey(client))
            {
                return _uncommittedChangesNumeric[client];
            }
            return new Dictionary<string, double>();
        }

        /// <summary>
        /// Besides the per-practice edit, flagged parameters update the project cache that
        /// GetColorResolver reads. That cache entry survives both cancel and save.
        /// </summary>
        protected internal void NotifyToothWorkFormTextual(Practice client, WorkType workType, Material material, TextualParameter param, ParamTextValue newValue, ParamTextValue defaultValue)
        {
            if (!_uncommittedChangesTextual.ContainsKey(client))
            {
                _uncommittedChangesTextual[client] = new Dictionary<String, ParamTextValue>();
            }
            _uncommittedChangesTextual[client][workType.ShortName + "$$" + material.ShortName + "$$" + param.ShortName] = newValue;
            if (param.UseLastSelectedValueAsDefaultInProject)
            {
                _projectTextualParameterCache[param] = newValue;
            }
        }

        /// <summary>
        /// Same mode and lookup rules as the numeric getter, including returning the live stored
        /// dictionary.
        /// </summary>
        public IDictionary<String, ParamTextValue> GetUncommittedDefaultClientChangesTextual(Practice client)
        {
            if (CurrentProductionMode != ProductionModes.Normal)
            {
                return new Dictionary<String, ParamTextValue>();
            }

            if (_uncommittedChangesTextual.ContainsKey(client))
            {
                return _uncommittedChangesTextual[client];
            }
            return new Dictionary<String, ParamTextValue>();
        }

        /// <summary>
        /// Dependent-textual edits are keyed by the parameter's UniqueId. They are cleared neither
        /// by NotifyChangesCanceled nor by SaveCustomDefinitions.
        /// </summary>
        protected internal void NotifyToothWorkFormDependentTextual(Practice client, WorkType workType, Material material, DependentTextualParameter param, ParamTextValue baseValue, string newValue, string defaultValue)
        {
            if (!_uncommittedChangesDependentTextual.ContainsKey(client))
            {
                _uncommittedChangesDependentTextual[client] = new Dictionary<String, string>();
            }
            string key = GetKeyForCache(workType, material, param);
            _uncommittedChangesDependentTextual[client][key] = newValue;
        }

        private string GetKeyForCache(WorkType workType, Material material, DependentTextualParameter param)
        {
            return workType.ShortName + "$$" + material.ShortName + "$$" + param.UniqueId;
        }

        /// <summary>
        /// Keyed by DependentParameterString, so a lookup finds an edit recorded through the other
        /// overload only when that string equals the parameter's UniqueId.
        /// </summary>
        private string GetKeyForCache(WorkType workType, Material material, TextualDependentToothWorkParameter param)
        {
            return workType.ShortName + "$$" + material.ShortName + "$$" + param.DependentParameterString;
        }

        /// <summary>
        /// Outside Normal mode the dependent-textual edits are hidden, just like the numeric and
        /// textual ones.
        /// </summary>
        public IDictionary<String, String> GetUncommittedDefaultClientChangesDependentTextual(Practice client)
        {
            if (CurrentProductionMode != ProductionModes.Normal)
            {
                return new Dictionary<String, String>();
            }

            if (_uncommittedChangesDependentTextual.ContainsKey(client))
            {
                return _uncommittedChangesDependentTextual[client];
            }
            return new Dictionary<String, String>();
        }
    }
}
