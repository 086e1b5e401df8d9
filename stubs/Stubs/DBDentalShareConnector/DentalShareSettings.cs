// Replacement for the maker's DBDentalShareConnector library (not to be had): the settings of the
// DentalShare connector. The DentalShare server cannot be had; a folder on this machine stands in
// for it.
using System;
using System.Collections.Generic;
using System.IO;
using DentalConfig;

namespace DBDentalShareConnector
{
    /// <summary>
    /// Read from the "DentalShareSettings" files (defaultsettings-DentalShare.xml,
    /// settings-DentalShare.xml) of the configuration folder.
    /// </summary>
    public class DentalShareSettings : ApplicationSettingsProviderBase
    {
        private static readonly string _root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DentalShare");

        /// <summary>
        /// The folder that stands in for the DentalShare server: every transfer is a folder in it
        /// holding the project's files and its <c>.transfermetadata</c>.
        /// </summary>
        public string ServerDir { get; set; } = Path.Combine(_root, "Server");

        /// <summary>
        /// The folder the downloaded projects are put in (and where the download client puts them).
        /// </summary>
        public string DownloadDir { get; set; } = Path.Combine(_root, "Download");

        /// <summary>
        /// The folder where the download client keeps the transfers it sent.
        /// </summary>
        public string SentItemsDir { get; set; } = Path.Combine(_root, "Sent");

        /// <summary>
        /// The published material configurations: <c>&lt;WorkParamsDir&gt;\&lt;user&gt;\&lt;display name&gt;.xml</c>.
        /// </summary>
        public string WorkParamsDir { get; set; } = Path.Combine(_root, "WorkParams");

        /// <summary>
        /// The accounts the login is checked against (user name to password).
        /// </summary>
        public Dictionary<string, string> Accounts { get; set; } = new Dictionary<string, string>();

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The domain of this user's group; a partner is named "user@domain".
        /// </summary>
        public string Domain { get; set; }

        public bool RememberCredentials { get; set; }

        /// <summary>
        /// The page opened by <see cref="DentalShareHelper.OpenDentalShareTroubleshooting"/>.
        /// </summary>
        public string TroubleshootingUrl { get; set; }

        public bool DentalShareIgnoreUploadPreselectionState { get; set; }

        /// <summary>
        /// True: an upload waits until the clock gives a time stamp that no transfer used yet;
        /// false: a repeated time stamp gets a counter.
        /// </summary>
        public bool WaitUntilNewTimeStampIsGenerated { get; set; }
    }
}
