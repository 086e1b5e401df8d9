namespace DentalDB.DataAccess.Model.Treatment.MaterialParameters
{
    /// <summary>
    /// Which material's parameter a stored material parameter value belongs to.
    /// </summary>
    public class MaterialParameterIdentifier
    {
        public string MaterialString { get; set; }
    }
}
