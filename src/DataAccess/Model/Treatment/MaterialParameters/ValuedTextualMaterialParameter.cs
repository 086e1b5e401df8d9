using DentalDB.Base.WorkParameters.Model.Materials;

namespace DentalDB.DataAccess.Model.Treatment.MaterialParameters
{
    /// <summary>
    /// A textual material parameter value; ValueString is the short name of the chosen value.
    /// </summary>
    public class ValuedTextualMaterialParameter : ValuedAbstractMaterialParameter
    {
        private MaterialParameter _parameter;
        private TextualMaterialParameterValue _value;

        public string ValueString { get; set; }

        /// <summary>
        /// The parameter of the material; null until resolved (Treatment.UpdateWorkParams).
        /// </summary>
        public MaterialParameter Parameter
        {
            get { return _parameter; }
            set
            {
                _parameter = value;
                if (value != null)
                {
                    ShortName = value.ShortName;
                }
            }
        }

        /// <summary>
        /// The chosen value (a TextualMaterialParameterValue); setting it stores its short name.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set
            {
                _value = (TextualMaterialParameterValue)value;
                ValueString = _value == null ? null : _value.ShortName;
            }
        }

        public TextualMaterialParameterValue DefaultValue
        {
            get { return Parameter == null ? null : Parameter.DefaultValue; }
        }

        public MaterialProperty MaterialProperty
        {
            get { return Parameter == null ? null : Parameter.MaterialProperty; }
        }

        public override ValuedAbstractMaterialParameter CloneParameter()
        {
            var copy = (ValuedTextualMaterialParameter)MemberwiseClone();
            copy.Id = 0;
            return copy;
        }
    }
}
