using System.Collections.Generic;

namespace DentalDB.Base.WorkParameters.Model.Treatment.Parameters
{
    /// <summary>
    /// A numeric parameter that takes one of a list of named values.
    /// </summary>
    public class NumericEnumParameter : NumericParameter
    {
        public IList<DoubleEnumValue> Values { get; } = new List<DoubleEnumValue>();

        public DoubleEnumValue DefaultValueObject { get; set; }
    }
}
