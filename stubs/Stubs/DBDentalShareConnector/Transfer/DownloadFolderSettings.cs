// Replacement for the maker's DBDentalShareConnector library (not to be had): the download
// client's folder setting.
namespace DBDentalShareConnector.Transfer
{
    public class DownloadFolderSettings
    {
        public string DownloadFolder { get; set; }

        /// <summary>
        /// The folder the download client puts the received projects in (the connector's
        /// DownloadDir setting).
        /// </summary>
        public static DownloadFolderSettings GetSetting()
        {
            return new DownloadFolderSettings { DownloadFolder = Config.ApplicationSettings.DownloadDir };
        }
    }
}
