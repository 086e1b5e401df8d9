namespace DentalDB.Trios
{
    /// <summary>
    /// The order's folder holds no scan data of a known format.
    /// </summary>
    public class TriosImportScanDataFormatDetectionError : TriosImportException
    {
        public TriosImportScanDataFormatDetectionError(string projectDir)
            : base("No scan data found in " + projectDir)
        {
        }
    }
}
