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
    }
}
