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
        private MaterialParameterIdentifier _parameterId;

        public ValuedTextualMaterialParameter()
        {
        }

        /// <summary>
        /// A value of the material parameter, not yet set.
        /// </summary>
        public ValuedTextualMaterialParameter(MaterialParameter parameter)
        {
            Parameter = parameter;
            ParameterId.MaterialString = parameter.Material == null ? null : parameter.Material.ShortName;
        }

        /// <summary>
        /// The material the parameter belongs to; never null.
        /// </summary>
        public MaterialParameterIdentifier ParameterId
        {
            get { return _parameterId ?? (_parameterId = new MaterialParameterIdentifier()); }
            set { _parameterId = value; }
        }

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
            copy._parameterId = new MaterialParameterIdentifier { MaterialString = ParameterId.MaterialString };
            return copy;
        }
    }
}
