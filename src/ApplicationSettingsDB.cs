using DentalConfig;
using DentalDB.Models;

namespace DentalDB
{
    /// <summary>
    /// DentalDB's settings. Every property can be set by the settings files (an element of its name).
    /// </summary>
    public class ApplicationSettingsDB : ApplicationSettingsProviderBase
    {
        #region Settings window and versions

        /// <summary>
        /// Marks a build made without the build system (version strings show "i").
        /// </summary>
        public static bool IsBuildWithoutBuildSystem
        {
            get { return BuildInfo.BuildNumberDay == 0; }
        }

        /// <summary>
        /// Set by the build system for a build of the release branch; false otherwise.
        /// </summary>
        public static bool IsBuildFromReleaseBranch { get; }

        /// <summary>
        /// Set by the build system for a build of the test branch; false otherwise.
        /// </summary>
        public static bool IsBuildFromTestBranch { get; }

        /// <summary>
        /// The engine build for the system information of the settings window.
        /// </summary>
        public string EngineBuild
        {
            get { return VersionUtil.EngineBuildString; }
        }

        public bool ChairsideMode { get; set; }

        public bool ImplantPlanningMode { get; set; }

        public bool IsClincianMode { get; set; }

        public bool ShowFullVersionNumber { get; set; }

        public string VendorProductName { get; set; }

        public string VendorProductVersion { get; set; }

        public string VendorProductVersionAboutBoxExtended { get; set; }

        public bool ShowVendorProductVersionInWindowTitle { get; set; }

        public string HardCodedMarketingName { get; set; }

        public bool IsInternalOrPrototypeVersion { get; set; }

        public bool? IsPrototypeRelease { get; set; }

        public string InternalOrPrototypeVersionTagDefault { get; set; }

        public bool ClientIdDetectGapInSequence { get; set; }

        public bool ForceShowFullIndicationList { get; set; }

        public bool AllowUserToSelectDataStoragePath { get; set; }

        public bool SettingsShowSystemInformationButton { get; set; }

        public StartButtonList StartButtonList { get; set; }

        public NetworkCopyingButton NetworkCopyingButton { get; set; } = new NetworkCopyingButton();

        public DentalShareUploadButton DentalShareUploadButton { get; set; } = new DentalShareUploadButton();

        public global::ApplicationSettingsDB.DentalShareModeEnum DentalShareMode { get; set; }

        public bool DentalShareWarnOnUploadIfDownloadIsDisabled { get; set; }

        public bool MultiDieEnabled { get; set; }

        /// <summary>
        /// The multi-die plugin in use (its file name without extension).
        /// </summary>
        public string MultiDiePluginName { get; set; }

        public bool ScanImport01Enabled { get; set; }

        public bool ScanImport01AutoImportEnabled { get; set; }

        public string ScanImport01WatchDir { get; set; }

        public bool ScanImport01AllowUserToConfigureImportViaSettingsWindow { get; set; }

        public bool ScanImport01UseModernFolderSelectionDialog { get; set; }

        public bool ScanImport02Enabled { get; set; }

        public bool ScanImport02AutoImportEnabled { get; set; }

        public bool ScanImport03Enabled { get; set; }

        public bool ScanImport03AutoImportEnabled { get; set; }

        public bool ScanImport04Enabled { get; set; }

        public bool ScanImport04AutoImportEnabled { get; set; }

        public bool DentalProjectAllowUserToConfigureImportViaSettingsWindow { get; set; }

        public bool DentalProjectAutoImportEnabled { get; set; }

        public string DentalProjectAutoImportWatchDir { get; set; }

        #endregion
    }
}
