namespace DentalDB.Base.WorkParameters.Model
{
    /// <summary>
    /// How the material choice lists its materials; a new object holds the defaults.
    /// </summary>
    public class MaterialListLayout
    {
        public uint Columns { get; set; } = 4;

        public uint RowHeight { get; set; } = 135;

        public bool ShowMaterialName { get; set; } = true;
    }
}
