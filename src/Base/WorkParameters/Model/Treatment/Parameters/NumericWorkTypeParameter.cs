namespace DentalDB.Base.WorkParameters.Model.Treatment.Parameters
{
    /// <summary>
    /// A ranged numeric parameter of a work definition with its default value.
    /// </summary>
    public class NumericWorkTypeParameter : WorkTypeParameter<NumericParameterRanged>
    {
        public double? Value { get; set; }

        public double MinValue
        {
            get { return Parameter.MinValue; }
        }

        public double MaxValue
        {
            get { return Parameter.MaxValue; }
        }
    }
}
