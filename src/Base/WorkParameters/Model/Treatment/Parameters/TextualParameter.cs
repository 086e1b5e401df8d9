using System.Collections.Generic;
using System.Linq;
using DentalDB.DentalObjects.Model.Treatment.Parameters.Dependent;

namespace DentalDB.Base.WorkParameters.Model.Treatment.Parameters
{
    /// <summary>
    /// A textual parameter: a list of values, a default, and the dependent parameters whose
    /// values follow from the chosen value.
    /// </summary>
    public class TextualParameter : AParameter
    {
        public IList<ParamTextValue> Values { get; } = new List<ParamTextValue>();

        public ParamTextValue DefaultValue { get; set; }

        public bool UseLastSelectedValueAsDefaultInProject { get; set; }

        public IList<DependentTextualParameter> DependentParameterList { get; } = new List<DependentTextualParameter>();

        /// <summary>
        /// The value of that short name, or null.
        /// </summary>
        public ParamTextValue FindValueById(string shortName)
        {
            return Values.FirstOrDefault(v => v.ShortName == shortName);
        }
    }
}
