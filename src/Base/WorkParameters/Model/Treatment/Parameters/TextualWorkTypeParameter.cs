using System.Collections.Generic;
using System.Linq;
using DentalDB.DentalObjects.Model.Treatment.Parameters.Dependent;

namespace DentalDB.Base.WorkParameters.Model.Treatment.Parameters
{
    /// <summary>
    /// A textual parameter of a work definition with its default value.
    /// </summary>
    public class TextualWorkTypeParameter : WorkTypeParameter<TextualParameter>
    {
        public ParamTextValue Value { get; set; }

        public IEnumerable<ParamTextValue> ParameterList
        {
            get { return Parameter.Values; }
        }

        public ParamTextValue FindValueById(string shortName)
        {
            return Parameter.FindValueById(shortName);
        }

        /// <summary>
        /// The first-level dependent parameter of that short name, or null.
        /// </summary>
        public DependentTextualParameter FindDependentParamById(string shortName)
        {
            return Parameter.DependentParameterList.FirstOrDefault(p => p.ShortName == shortName);
        }
    }
}
