namespace DentalDB.Base.WorkParameters.Model.Treatment
{
    /// <summary>
    /// A free-text field of a project that the material configuration asks for.
    /// </summary>
    public class JobCustomInfoField
    {
        public string ShortName { get; set; }

        public string Description { get; set; }

        public bool IsRequired { get; set; }

        /// <summary>
        /// The entered values are remembered and offered again.
        /// </summary>
        public bool KeepHistory { get; set; }

        public int HistorySize { get; set; }

        public bool UseLastEnteredAsDefaultValue { get; set; }
    }
}
