namespace DentalDB.DentalObjects
{
    /// <summary>
    /// How 3M cases are imported (setting <c>ScanImport02WatchDirImportMode</c>).
    /// </summary>
    public enum ScanImport02ImportMode
    {
        /// <summary>Only by the toolbar command.</summary>
        ManuallyOnDemand,
        /// <summary>Case folders arriving in the watched folder.</summary>
        CaseFolder,
        /// <summary>Case files with one of the <c>ScanImport02DirectModeExtensions</c> arriving in the watched folder.</summary>
        DirectMode
    }
}
