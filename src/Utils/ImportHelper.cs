namespace DentalDB.Utils
{
    /// <summary>
    /// Ids of the scanner importers: their logger, notification list and the plugin id of the jobs
    /// they import (<c>Treatment.ImportedPluginId</c>).
    /// </summary>
    public static class ImportHelper
    {
        public const string ITERO_ID = "ScanImport01";

        public const string THREEM_ID = "ScanImport02";

        public const string TRIOS_ID = "ScanImport03";

        public const string E4D_ID = "ScanImport04";
    }
}
