using System;
using System.Collections.Generic;
using System.Linq;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.MaterialParameters;
using DentalDB.DataAccess.Model.Treatment.Parameters;
using DentalDB.DentalObjects.Model.Treatment.Parameters.Dependent;

namespace DentalDB.ToothWorkSelection.Controllers
{
    /// <summary>
    /// The logic of the per-tooth restoration dialog below its controls: the values a textual
    /// parameter's dependent parameters take, the check of unset material properties, and the tooth
    /// work built from the choices.
    /// </summary>
    public static class ToothWorkParamsController
    {
        /// <summary>
        /// The dependent parameters that apply to <paramref name="value"/> of the textual parameter,
        /// down the whole tree, by unique id, each with its value: the preferred one when it is
        /// offered, else the first offered value.
        /// </summary>
        public static IDictionary<string, string> GetDependentParameterValues(TextualParameter parameter, ParamTextValue value, IDictionary<string, string> preferred)
        {
            var result = new Dictionary<string, string>();
            if (parameter != null && value != null)
            {
                CollectDependentValues(parameter.DependentParameterList, value, preferred, result);
            }
            return result;
        }

        private static void CollectDependentValues(IEnumerable<DependentTextualParameter> parameters, object parentValue, IDictionary<string, string> preferred, IDictionary<string, string> result)
        {
            foreach (DependentTextualParameter dependent in parameters)
            {
                List<string> offered = dependent.GetDependentValuesFromObject(parentValue).Select(v => v.ShortName).ToList();
                if (offered.Count == 0)
                {
                    continue;
                }
                string chosen;
                if (preferred == null || !preferred.TryGetValue(dependent.UniqueId, out chosen) || !offered.Contains(chosen))
                {
                    chosen = offered[0];
                }
                result[dependent.UniqueId] = chosen;
                CollectDependentValues(dependent.DependentParameterList, chosen, preferred, result);
            }
        }

        /// <summary>
        /// Whether a material property still has the value that stands for "nothing selected"
        /// (<paramref name="noSelectionValue"/>); materials whose short name ends with
        /// <paramref name="ignoredMaterialPostfix"/> are not checked.
        /// </summary>
        public static bool HasUnsetMaterialProperty(Material material, IEnumerable<TextualMaterialParameterValue> values, string noSelectionValue, string ignoredMaterialPostfix)
        {
            if (string.IsNullOrEmpty(noSelectionValue) || material == null
                || (!string.IsNullOrEmpty(ignoredMaterialPostfix) && material.ShortName != null && material.ShortName.EndsWith(ignoredMaterialPostfix, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            return values.Any(v => v == null || v.ShortName == noSelectionValue);
        }

        /// <summary>
        /// The tooth work of the dialog: work type and material of <paramref name="wd"/>, the
        /// numeric values by parameter short name, the textual values with their dependent values,
        /// and the material parameter values. The connector of the work it replaces (if any) is
        /// kept.
        /// </summary>
        public static ToothWork CreateToothWork(string toothId, WorkDefinition wd, ToothWork replacedWork,
            IDictionary<string, double?> numericValues,
            IEnumerable<Tuple<TextualWorkTypeParameter, ParamTextValue, IDictionary<string, string>>> textualValues,
            IDictionary<MaterialParameter, TextualMaterialParameterValue> materialValues)
        {
            var tw = new ToothWork
            {
                ToothId = toothId,
                WorkType = wd.WorkType,
                Material = wd.Material,
                MesialConnector = replacedWork != null && replacedWork.MesialConnector
            };
            foreach (KeyValuePair<string, double?> numeric in numericValues)
            {
                tw.AddItem(new NumericToothWorkParameter { ParameterString = numeric.Key, Value = numeric.Value });
            }
            foreach (var textual in textualValues)
            {
                var tp = new TextualToothWorkParameter { TextParameter = textual.Item1.Parameter, Value = textual.Item2 };
                foreach (KeyValuePair<string, string> dependent in textual.Item3)
                {
                    tp.AddDependentParameter(new TextualDependentToothWorkParameter(tp, dependent.Key, dependent.Value));
                }
                tw.AddItem(tp);
            }
            foreach (KeyValuePair<MaterialParameter, TextualMaterialParameterValue> material in materialValues)
            {
                tw.MaterialParameterList.Add(new ValuedTextualMaterialParameter { Parameter = material.Key, Value = material.Value });
            }
            return tw;
        }

        /// <summary>
        /// The practice's defaults for the work's definition made the values of <paramref name="tw"/>:
        /// the practice's existing definition (if any) with its values replaced, else a new one.
        /// </summary>
        public static CustomWorkDefinition ToPracticeDefaults(CustomWorkDefinition existing, Practice practice, WorkDefinition wd, ToothWork tw)
        {
            CustomWorkDefinition cwd = existing ?? new CustomWorkDefinition { Practice = practice };
            cwd.WorkDefinitionEntry = wd;
            cwd.ParamList.Clear();
            foreach (AToothWorkParameter parameter in tw.Items)
            {
                cwd.ParamList.Add(parameter.CloneParameter());
            }
            return cwd;
        }
    }
}
