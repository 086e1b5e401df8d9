namespace DentalDB.DataAccess.Model.Treatment.Parameters
{
    /// <summary>
    /// The value of a parameter that depends on a textual tooth-work parameter (table
    /// DependentToothWorkParameters); DependentParameterString is the dependent parameter's unique id.
    /// </summary>
    public class TextualDependentToothWorkParameter
    {
        public long Id { get; set; }

        public TextualToothWorkParameter ParentParameter { get; set; }

        public string DependentParameterString { get; set; }

        public string DependentParamValueString { get; set; }
    }
}
