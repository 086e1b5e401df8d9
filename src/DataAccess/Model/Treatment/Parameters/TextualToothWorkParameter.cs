using System.Collections.Generic;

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

        public string ValueString { get; set; }

        public IList<TextualDependentToothWorkParameter> DependentParameterList { get; set; }

        public void AddDependentParameter(TextualDependentToothWorkParameter parameter)
        {
            parameter.ParentParameter = this;
            DependentParameterList.Add(parameter);
        }

        protected override object GetValue()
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
