using System.Collections.Generic;
using System.Linq;

namespace DentalDB.DataAccess.Model.Treatment.TreatmentParameters
{
    /// <summary>
    /// A textual treatment parameter value: ValueString is the short name of the chosen value,
    /// EnforcedValueString a value that the import enforces (it then replaces the choice).
    /// </summary>
    public class ValuedTextualTreatmentParameter : ValuedAbstractTreatmentParameter
    {
        public string ValueString { get; set; }

        public string EnforcedValueString { get; set; }

        /// <summary>
        /// True once the value was read from or written to the database.
        /// </summary>
        public bool IsPersisted { get; set; }

        public ValuedTextualTreatmentParameter CloneParameter()
        {
            var copy = (ValuedTextualTreatmentParameter)MemberwiseClone();
            copy.Id = 0;
            return copy;
        }

        /// <summary>
        /// True when both lists hold the same parameters with the same values, in any order.
        /// </summary>
        public static bool IsSameParameters(IList<ValuedTextualTreatmentParameter> first, IList<ValuedTextualTreatmentParameter> second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }
            return first.Count == second.Count
                && first.All(p => second.Any(o => o.ParameterString == p.ParameterString && o.ValueString == p.ValueString));
        }
    }
}
