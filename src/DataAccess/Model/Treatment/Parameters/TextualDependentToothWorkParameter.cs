namespace DentalDB.DataAccess.Model.Treatment.Parameters
{
    /// <summary>
    /// The value of a parameter that depends on a textual tooth-work parameter (table
    /// DependentToothWorkParameters); DependentParameterString is the dependent parameter's unique id.
    /// </summary>
    public class TextualDependentToothWorkParameter
    {
        public TextualDependentToothWorkParameter()
        {
        }

        public TextualDependentToothWorkParameter(TextualToothWorkParameter parent, string dependentParameterString, string valueShortName)
        {
            ParentParameter = parent;
            DependentParameterString = dependentParameterString;
            DependentParamValueString = valueShortName;
        }

        public long Id { get; set; }

        public TextualToothWorkParameter ParentParameter { get; set; }

        public string DependentParameterString { get; set; }

        public string DependentParamValueString { get; set; }

        /// <summary>
        /// The dependent parameter's short name: the last part of its unique id.
        /// </summary>
        public string ShortName
        {
            get
            {
                string id = DependentParameterString ?? "";
                return id.Substring(id.LastIndexOf(DentalObjects.Model.Treatment.Parameters.Dependent.DependentTextualParameter.PathSeparator) + 1);
            }
        }
    }
}
