using System.Collections.Generic;
using System.Linq;

namespace DentalDB.Base.WorkParameters.Model.Materials
{
    /// <summary>
    /// A textual parameter of a material with its values and default.
    /// </summary>
    public class MaterialParameter
    {
        public string ShortName { get; set; }

        public Material Material { get; set; }

        public MaterialProperty MaterialProperty { get; set; }

        public IList<TextualMaterialParameterValue> Values { get; } = new List<TextualMaterialParameterValue>();

        public TextualMaterialParameterValue DefaultValue { get; set; }

        /// <summary>
        /// The value of that short name, or null.
        /// </summary>
        public TextualMaterialParameterValue FindValueById(string shortName)
        {
            return Values.FirstOrDefault(v => v.ShortName == shortName);
        }
    }
}
