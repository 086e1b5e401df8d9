namespace DentalDB.Persister.Loader
{
    /// <summary>
    /// What a dental project says about where it comes from, for choosing the lab it goes into.
    /// </summary>
    public class DentalProjectImportInfos
    {
        public string ProjectFileName { get; set; }

        public string LaboratoryName { get; set; }

        public string PracticeName { get; set; }

        /// <summary>
        /// Set by the lab choice: the project goes into the default lab and is stored as a job made
        /// here, not as an imported one.
        /// </summary>
        public bool IsProjectImportedFromCadDataAndShallBeHandledAsLocallyCreated { get; set; }
    }
}
