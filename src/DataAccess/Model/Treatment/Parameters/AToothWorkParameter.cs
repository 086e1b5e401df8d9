namespace DentalDB.DataAccess.Model.Treatment.Parameters
{
    /// <summary>
    /// A parameter value of a tooth work or of a practice's custom work definition (table
    /// ToothWorkParameters); ParameterString is the short name of the work-type parameter.
    /// </summary>
    public abstract class AToothWorkParameter
    {
        public long Id { get; set; }

        public string ParameterString { get; set; }

        public string ShortName
        {
            get { return ParameterString; }
        }

        public object Value
        {
            get { return GetValue(); }
        }

        protected abstract object GetValue();

        /// <summary>
        /// The stored form of the value, by which two parameters are compared.
        /// </summary>
        protected virtual object GetStoredValue()
        {
            return GetValue();
        }

        /// <summary>
        /// A copy that is not yet stored.
        /// </summary>
        public virtual AToothWorkParameter CloneParameter()
        {
            var copy = (AToothWorkParameter)MemberwiseClone();
            copy.Id = 0;
            return copy;
        }

        public bool IsSame(AToothWorkParameter other)
        {
            return other != null && other.GetType() == GetType() && other.ParameterString == ParameterString && Equals(other.GetStoredValue(), GetStoredValue());
        }
    }
}
