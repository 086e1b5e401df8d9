namespace DentalDB.DataAccess.Model.Treatment.Parameters
{
    public class NumericToothWorkParameter : AToothWorkParameter
    {
        public new double? Value { get; set; }

        protected override object GetValue()
        {
            return Value;
        }
    }
}
