using System.Collections.Generic;
using System.Linq;

namespace DentalDB.Base.WorkParameters.Model.Treatment.Parameters
{
    /// <summary>
    /// A numeric list parameter of a work definition with its default value.
    /// </summary>
    public class NumericEnumWorkTypeParameter : WorkTypeParameter<NumericEnumParameter>
    {
        public DoubleEnumValue Value { get; set; }

        public IEnumerable<DoubleEnumValue> Values
        {
            get { return Parameter.Values; }
        }

        /// <summary>
        /// The entry with exactly that value, or null.
        /// </summary>
        public DoubleEnumValue FromDouble(double value)
        {
            return Values.FirstOrDefault(v => v.Value == value);
        }
    }
}
