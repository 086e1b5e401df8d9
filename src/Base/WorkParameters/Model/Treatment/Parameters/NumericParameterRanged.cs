namespace DentalDB.Base.WorkParameters.Model.Treatment.Parameters
{
    /// <summary>
    /// A numeric parameter whose value lies between MinValue and MaxValue (both included).
    /// </summary>
    public class NumericParameterRanged : NumericParameter
    {
        public double MinValue { get; set; }

        public double MaxValue { get; set; }
    }
}
