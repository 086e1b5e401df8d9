namespace DentalDB.ThreeM
{
    /// <summary>
    /// The case folder holds no scan data of a known format.
    /// </summary>
    public class _3MImportScanDataFormatDetectionError : _3MImportException
    {
        public _3MImportScanDataFormatDetectionError(string projectDir)
            : base("No scan data found in " + projectDir)
        {
        }
    }
}
