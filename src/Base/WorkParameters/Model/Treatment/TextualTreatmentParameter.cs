using System.Collections.Generic;
using System.Linq;

namespace DentalDB.Base.WorkParameters.Model.Treatment
{
    /// <summary>
    /// A project (treatment) parameter of the material configuration, e.g. the tooth colour.
    /// </summary>
    public class TextualTreatmentParameter
    {
        /// <summary>
        /// The value of a parameter that has no value chosen yet.
        /// </summary>
        public static readonly TextualTreatmentParameterValue NO_DEFAULT_VALUE = new TextualTreatmentParameterValue { ShortName = "" };

        public string ShortName { get; set; }

        public string Description { get; set; }

        public IList<TextualTreatmentParameterValue> ParameterValueList { get; } = new List<TextualTreatmentParameterValue>();

        public TextualTreatmentParameterValue DefaultValue { get; set; }

        /// <summary>
        /// The default when both jaws have restorations.
        /// </summary>
        public TextualTreatmentParameterValue DefaultValueOnBothJaws { get; set; }

        /// <summary>
        /// The value of that short name, or null.
        /// </summary>
        public TextualTreatmentParameterValue GetValueByKeyword(string keyword)
        {
            return ParameterValueList.FirstOrDefault(v => v.ShortName == keyword);
        }
    }
}
