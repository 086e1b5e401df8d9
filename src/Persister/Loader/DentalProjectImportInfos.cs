namespace DentalDB.Persister.Loader
{
    /// <summary>
    /// The dental project being imported, for choosing the lab it goes into; the chooser may ask to
    /// handle it as a job created here.
    /// </summary>
    public class DentalProjectImportInfos
    {
        public string DentalProjectUri { get; set; }

        /// <summary>
        /// The project (from this program's own data) goes into the default lab as a local job, not
        /// as an imported one.
        /// </summary>
        public bool IsProjectImportedFromCadDataAndShallBeHandledAsLocallyCreated { get; set; }
    }
}
