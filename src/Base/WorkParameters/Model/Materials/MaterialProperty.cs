namespace DentalDB.Base.WorkParameters.Model.Materials
{
    /// <summary>
    /// The property a material parameter sets (e.g. "Shade"); the same property of different
    /// materials is equal.
    /// </summary>
    public class MaterialProperty
    {
        public string ShortName { get; set; }

        public override bool Equals(object obj)
        {
            MaterialProperty other = obj as MaterialProperty;
            return other != null && other.ShortName == ShortName;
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
