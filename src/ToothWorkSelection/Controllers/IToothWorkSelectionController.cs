using DentalDB.Base.WorkParameters.Model;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.ToothWorkSelection.Views;

namespace DentalDB.ToothWorkSelection.Controllers
{
    /// <summary>
    /// What the per-tooth restoration dialog (<see cref="ToothWorkParams"/>) asks of the treatment
    /// it edits: defaults and their highlight colours, the suggested material, and taking over,
    /// clearing and closing.
    /// </summary>
    public interface IToothWorkSelectionController
    {
        /// <summary>
        /// The dialog's work for its tooth is accepted into the treatment.
        /// </summary>
        void ToothWorkSelected(ToothWork tw);

        void ClearToothWork(string toothId);

        /// <summary>
        /// The dialog for <paramref name="toothId"/> has closed after <paramref name="action"/>.
        /// </summary>
        void CloseToothWorkForm(string toothId, WorkParamsLastAction action);

        Material GetMaterialSuggestion(WorkType workType, string toothId);

        ParamValueHighlightColorResolver GetColorResolver(NumericWorkTypeParameter wdParam, WorkDefinition wd, Practice practice, ref double? defaultValue);

        ParamValueHighlightColorResolver GetColorResolver(NumericEnumWorkTypeParameter wdParam, WorkDefinition wd, Practice practice, ref double? defaultValue);

        ParamValueHighlightColorResolver GetColorResolver(TextualWorkTypeParameter wdParam, WorkDefinition wd, Practice p, ref ParamTextValue defaultValue);

        bool ContainsValueFor(Material m, MaterialProperty matProp);

        /// <summary>
        /// The value last chosen in this treatment for the property of the material.
        /// </summary>
        TextualMaterialParameterValue GetMaterialParameterValue(Material mat, MaterialProperty matProperty);

        /// <summary>
        /// The practice's defaults for the work type and material changed in this session, or null.
        /// </summary>
        CustomWorkDefinition GetCustomDefinition(Practice p, WorkType wt, Material m);

        /// <summary>
        /// Makes the definition the practice's defaults; they are stored with the treatment.
        /// </summary>
        void UpdateCustomDefinition(Practice p, CustomWorkDefinition cwd);
    }
}
