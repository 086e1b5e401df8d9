namespace DentalDB.DentalObjects
{
    /// <summary>
    /// How iTero cases arrive in the watched folder (setting <c>ScanImport01WatchDirImportMode</c>).
    /// </summary>
    public enum ScanImport01ImportMode
    {
        /// <summary>A case folder, named by the user, holding the export file.</summary>
        ManualDirectoryNaming,
        /// <summary>A case folder named by the scanner; only the export file is removed after import.</summary>
        AutomaticDirectoryNaming,
        /// <summary>A zip archive of the case folder.</summary>
        ZippedFile
    }
}
