// Replacement for the enum of the maker's ApplicationSettingsDB namespace (not to be had): how
// DentalDB takes part in DentalShare.
namespace ApplicationSettingsDB
{
    /// <summary>
    /// Each member needs a translation key "DentalShareMode.&lt;member&gt;" (the settings window
    /// shows the members under these keys).
    /// </summary>
    public enum DentalShareModeEnum
    {
        /// <summary>Projects are only uploaded; nothing is downloaded.</summary>
        UploadOnly,

        /// <summary>Projects are uploaded and downloaded through the DentalShare box.</summary>
        DentalShareBoxDownload,

        /// <summary>Projects are uploaded and downloaded through the DentalShare service over HTTPS.</summary>
        RemoteViaHTTPS
    }
}
