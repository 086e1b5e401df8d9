using System.Collections.Generic;
using System.Linq;
using DentalDB.Base.WorkParameters.Model.Treatment;

namespace DentalDB.DataAccess.Model.Treatment.TreatmentParameters
{
    /// <summary>
    /// A textual treatment parameter value: ValueString is the short name of the chosen value,
    /// EnforcedValueString a value that the import enforces (it then replaces the choice).
    /// </summary>
    public class ValuedTextualTreatmentParameter : ValuedAbstractTreatmentParameter
    {
        private TextualTreatmentParameter _parameter;
        private TextualTreatmentParameterValue _value;

        public string ValueString { get; set; }

        /// <summary>
        /// The parameter of the material configuration; null until resolved (Treatment.UpdateWorkParams).
        /// </summary>
        public TextualTreatmentParameter Parameter
        {
            get { return _parameter; }
            set
            {
                _parameter = value;
                if (value != null)
                {
                    ParameterString = value.ShortName;
                }
            }
        }

        /// <summary>
        /// The chosen value; setting it stores its short name.
        /// </summary>
        public TextualTreatmentParameterValue Value
        {
            get { return _value; }
            set
            {
                _value = value;
                ValueString = value == null ? null : value.ShortName;
            }
        }

        public IList<TextualTreatmentParameterValue> ParameterList
        {
            get { return Parameter == null ? new List<TextualTreatmentParameterValue>() : Parameter.ParameterValueList; }
        }

        public override string Description
        {
            get { return Parameter == null || string.IsNullOrEmpty(Parameter.Description) ? ParameterString : Parameter.Description; }
        }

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
        /// Every parameter has a value (the configuration's "no default" value counts as none).
        /// </summary>
        public static bool AllTextualTreatmentParameterValuesSet(IEnumerable<ValuedTextualTreatmentParameter> parameters)
        {
            return GetFirstUnsetTreatmentParameter(parameters) == null;
        }

        public static ValuedTextualTreatmentParameter GetFirstUnsetTreatmentParameter(IEnumerable<ValuedTextualTreatmentParameter> parameters)
        {
            return parameters.FirstOrDefault(p => string.IsNullOrEmpty(p.ValueString));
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
