namespace DentalDB.DataAccess.Model.Treatment.MaterialParameters
{
    /// <summary>
    /// A textual material parameter value; ValueString is the short name of the chosen value.
    /// </summary>
    public class ValuedTextualMaterialParameter : ValuedAbstractMaterialParameter
    {
        public string ValueString { get; set; }

        public override ValuedAbstractMaterialParameter CloneParameter()
        {
            var copy = (ValuedTextualMaterialParameter)MemberwiseClone();
            copy.Id = 0;
            return copy;
        }
    }
}
