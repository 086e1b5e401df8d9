namespace DentalDB.DataAccess.Model.Treatment.MaterialParameters
{
    /// <summary>
    /// A material parameter value of a tooth work (table ValuedMaterialParameters); ShortName is
    /// the material parameter's short name.
    /// </summary>
    public abstract class ValuedAbstractMaterialParameter
    {
        public long Id { get; set; }

        public string ShortName { get; set; }

        public abstract ValuedAbstractMaterialParameter CloneParameter();
    }
}
