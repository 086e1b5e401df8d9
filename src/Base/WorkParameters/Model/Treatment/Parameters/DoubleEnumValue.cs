namespace DentalDB.Base.WorkParameters.Model.Treatment.Parameters
{
    /// <summary>
    /// One named value of a <see cref="NumericEnumParameter"/>.
    /// </summary>
    public class DoubleEnumValue
    {
        public double Value { get; set; }

        public string Keyword { get; set; }

        public override string ToString()
        {
            return Keyword;
        }
    }
}
