namespace DentalDB.DataAccess.Model.Treatment.TreatmentParameters
{
    /// <summary>
    /// A treatment parameter value of a treatment (table TreatmentValuedParameters); ParameterString
    /// (column ParamSN) is the treatment parameter's short name.
    /// </summary>
    public abstract class ValuedAbstractTreatmentParameter
    {
        public long Id { get; set; }

        public string ParameterString { get; set; }

        public string ShortName
        {
            get { return ParameterString; }
        }

        public virtual string Description
        {
            get { return ParameterString; }
        }
    }
}
