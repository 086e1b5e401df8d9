using System.Collections.Generic;
using DentalConfig;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;

namespace DentalDB.DataAccess.Model.Treatment.Parameters
{
    /// <summary>
    /// A textual parameter value of a tooth work (table TextualToothWorkParameter): ValueString is
    /// the short name of the chosen value; values of dependent parameters hang below it.
    /// </summary>
    public class TextualToothWorkParameter : AToothWorkParameter
    {
        public TextualToothWorkParameter()
        {
            DependentParameterList = new List<TextualDependentToothWorkParameter>();
        }

        private ParamTextValue _value;
        public string ValueString { get; set; }

        /// <summary>
        /// The parameter of the material configuration; null until resolved (Treatment.UpdateWorkParams).
        /// </summary>
        public TextualParameter TextParameter
        {
            get { return _textParameter; }
            set
            {
                _textParameter = value;
                if (value != null)
                {
                    ParameterString = value.ShortName;
                }
            }
        }

        private TextualParameter _textParameter;

        /// <summary>
        /// The chosen value; setting it stores its short name.
        /// </summary>
        public new ParamTextValue Value
        {
            get { return _value; }
            set
            {
                _value = value;
                ValueString = value == null ? null : value.ShortName;
            }
        }

        /// <summary>
        /// The translated display name of the parameter.
        /// </summary>
        public string Description
        {
            get { return ConfigBase.Translation[AParameter.TranslateKey(ParameterString)]; }
        }

        public IList<TextualDependentToothWorkParameter> DependentParameterList { get; set; }

        /// <summary>
        /// The dependent parameters as trees (see DependentToothParameterTree).
        /// </summary>
        public IEnumerable<DentalObjects.Model.Treatment.Parameters.Dependent.DependentToothParameterTree> GetDependentParametersAsTree()
        {
            return DentalObjects.Model.Treatment.Parameters.Dependent.DependentToothParameterTree.Build(DependentParameterList);
        }

        public void AddDependentParameter(TextualDependentToothWorkParameter parameter)
        {
            parameter.ParentParameter = this;
            DependentParameterList.Add(parameter);
        }

        protected override object GetValue()
        {
            return Value;
        }

        protected override object GetStoredValue()
        {
            return ValueString;
        }

        public override AToothWorkParameter CloneParameter()
        {
            var copy = (TextualToothWorkParameter)base.CloneParameter();
            copy.DependentParameterList = new List<TextualDependentToothWorkParameter>();
            foreach (TextualDependentToothWorkParameter dependent in DependentParameterList)
            {
                copy.AddDependentParameter(new TextualDependentToothWorkParameter { DependentParameterString = dependent.DependentParameterString, DependentParamValueString = dependent.DependentParamValueString });
            }
            return copy;
        }
    }
}
