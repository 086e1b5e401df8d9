using System.Collections.Generic;
using System.Linq;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;

namespace DentalDB.Base.WorkParameters.Model.Materials
{
    /// <summary>
    /// A material allowed for a work type, with the parameters and lab defaults of that pair.
    /// </summary>
    public class WorkDefinition
    {
        public WorkType WorkType { get; set; }

        public Material Material { get; set; }

        public IList<NumericWorkTypeParameter> NumericParams { get; } = new List<NumericWorkTypeParameter>();

        public IList<NumericEnumWorkTypeParameter> NumericEnumParams { get; } = new List<NumericEnumWorkTypeParameter>();

        public IList<TextualWorkTypeParameter> TextualParams { get; } = new List<TextualWorkTypeParameter>();

        /// <summary>
        /// The ranged numeric parameters; with visibleOnly, those hidden from the user are left out.
        /// </summary>
        public IList<NumericWorkTypeParameter> GetNumericParams(bool visibleOnly)
        {
            return NumericParams.Where(p => !visibleOnly || !p.IsHiddenFromUser()).ToList();
        }

        public IList<NumericEnumWorkTypeParameter> GetNumericEnumParams(bool visibleOnly)
        {
            return NumericEnumParams.Where(p => !visibleOnly || !p.IsHiddenFromUser()).ToList();
        }

        public IList<TextualWorkTypeParameter> GetTextualParams(bool visibleOnly)
        {
            return TextualParams.Where(p => !visibleOnly || !p.IsHiddenFromUser()).ToList();
        }

        public override string ToString()
        {
            return Material == null ? base.ToString() : Material.ToString();
        }
    }
}
