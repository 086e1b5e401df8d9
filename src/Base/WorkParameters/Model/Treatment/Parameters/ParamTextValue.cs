namespace DentalDB.Base.WorkParameters.Model.Treatment.Parameters
{
    /// <summary>
    /// One value of a textual parameter. Two values are equal when their kind and short name are.
    /// </summary>
    public class ParamTextValue
    {
        public string ShortName { get; set; }

        public string Description { get; set; }

        public override bool Equals(object obj)
        {
            ParamTextValue other = obj as ParamTextValue;
            return other != null && other.GetType() == GetType() && other.ShortName == ShortName;
        }

        public override int GetHashCode()
        {
            return ShortName == null ? 0 : ShortName.GetHashCode();
        }

        public override string ToString()
        {
            return ShortName;
        }
    }
}
