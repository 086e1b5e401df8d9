using DentalDB.DentalObjects;
using DentalConfig;
using DentalDB.Models;

namespace DentalDB
{
    /// <summary>
    /// DentalDB's settings. Every property can be set by the settings files (an element of its name).
    /// </summary>
    public class ApplicationSettingsDB : ApplicationSettingsProviderBase
    {
        #region Database

        /// <summary>
        /// The database connection; null means the default SQLite file (see SQLSettings.CreateDefaultSettings).
        /// </summary>
        public SQLSettings SQLSettings { get; set; }

        #endregion

        #region WorkParams

        private string _workParamsDB;

        /// <summary>
        /// The standard material configuration file (relative to the program's folder); by default the one shipped in its db folder.
        /// </summary>
        public string WorkParamsDB
        {
            get { return System.IO.Path.Combine(AppDir, _workParamsDB ?? System.IO.Path.Combine("db", "WorkParams.xml")); }
            set { _workParamsDB = value; }
        }

        /// <summary>
        /// Key (in <see cref="LocalWorkParamsDBList"/>) of the provider's configuration to use instead of the standard one.
        /// </summary>
        public string WorkParamsDBProviderSelected { get; set; }

        private System.Collections.Generic.Dictionary<string, string> _localWorkParamsDBList = new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>
        /// The local material configurations offered for selection: provider key to file. The
        /// standard configuration (<see cref="WorkParamsDB"/>) is among them as "Standard".
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> LocalWorkParamsDBList
        {
            get
            {
                if (_localWorkParamsDBList != null && !_localWorkParamsDBList.ContainsKey("Standard"))
                {
                    _localWorkParamsDBList["Standard"] = WorkParamsDB;
                }
                return _localWorkParamsDBList;
            }
            set { _localWorkParamsDBList = value; }
        }

        /// <summary>
        /// The selected provider's configuration file, else <see cref="WorkParamsDB"/>.
        /// </summary>
        public string WorkParamsDBFileToUse
        {
            get
            {
                string file;
                if (!string.IsNullOrEmpty(WorkParamsDBProviderSelected) && LocalWorkParamsDBList != null
                    && LocalWorkParamsDBList.TryGetValue(WorkParamsDBProviderSelected, out file))
                {
                    return file;
                }
                return WorkParamsDB;
            }
        }

        /// <summary>
        /// The user's chosen material configuration (URI), stored in the user settings.
        /// </summary>
        public string DefaultWorkParamsUri { get; set; }

        /// <summary>
        /// Unsigned material configurations may be used. On by default: the configuration shipped with the program is unsigned.
        /// </summary>
        public bool EnableUnsignedWorkParams { get; set; } = true;

        public bool ForceWorkParamsInfoCacheUpdate { get; set; }

        /// <summary>
        /// The selection dialog warns of an outdated configuration with a notice instead of inline.
        /// </summary>
        public bool UseLegacyMaterialConfigurationWarning { get; set; }

        /// <summary>
        /// Hashes of DentalShare configurations that count as no configuration.
        /// </summary>
        public System.Collections.Generic.List<string> DentalshareWorkParamsHashesTreatedAsNotSet { get; set; } = new System.Collections.Generic.List<string>();

        public bool NotifyUserWhenConstructionDataExistsBeforeMaterialConfigurationSwitch { get; set; }

        public bool NotifyUserWhenScenesExistsBeforeMaterialConfigurationSwitch { get; set; }

        public bool NotifyUserWhenMaterialConfigurationAdjustWasRequired { get; set; }

        public bool NotifyUserWhenMaterialConfigurationDiffersFromUsedInProject { get; set; }

        /// <summary>
        /// Settings key of the project parameter that fills %tc in the path and file name templates.
        /// </summary>
        public string ToothColorKey { get; set; }

        public string PathTemplate { get; set; }

        public string FilenameTemplate { get; set; }

        /// <summary>
        /// Folder with one subfolder per material holding the designs queued for production.
        /// </summary>
        public string ExternalNestingQueueDir { get; set; }

        /// <summary>
        /// Order of the materials offered as replacement when a material configuration is switched.
        /// </summary>
        public DentalConfig.ApplicationSettings.MaterialSortOrder MaterialSortOrder { get; set; }

        /// <summary>
        /// The display name of a material configuration provider (a key of <see cref="LocalWorkParamsDBList"/>):
        /// the translation of "WorkParamsDBProvider.&lt;key&gt;", else the key.
        /// </summary>
        public string WorkParamsDBTranslateProviderName(string key)
        {
            string name = key;
            ConfigBase.Translation.TryTranslate("WorkParamsDBProvider." + key, ref name);
            return name;
        }

        #endregion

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

        /// <summary>
        /// The number of dies on the die plate of the multi-die production.
        /// </summary>
        public int MultiDieCount { get; set; } = 12;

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

        #region Practices, patients and technicians

        public bool HidePatientBirthday { get; set; }

        public bool PracticeRequireEmail { get; set; }

        /// <summary>
        /// A text accepted in place of a practice's e-mail address when one is required.
        /// </summary>
        public string AcceptKeywordAsValidEmail { get; set; }

        public CustomerIdOptions CustomerIdOptions { get; set; } = new CustomerIdOptions();

        public CountryLanguageSortOrder CountryLanguageSortOrder { get; set; }

        public CountryLanguageGroupOrder CountryLanguageGroupOrder { get; set; }

        /// <summary>
        /// Language (short name) of a practice created by a scan import.
        /// </summary>
        public string ScanImport01_DefaultLanguage { get; set; }

        /// <summary>
        /// Dialogs are shown inside the main window when it is at least this high and wide; with
        /// both 0 they open in their own window.
        /// </summary>
        public int ShowDialogsInMainWindowMinHeight { get; set; }

        public int ShowDialogsInMainWindowMinWidth { get; set; }

        #endregion

        #region Imports
        /// <summary>
        /// Full path of the 3D viewer, looked up by the file filters as "SolverenViewer3DPath".
        /// </summary>
        public string SolverenViewer3DPathRooted { get; set; }

        public DentalDB.DentalObjects.ScanImport01ImportMode ScanImport01WatchDirImportMode { get; set; }

        public string iTeroMappingDB { get; set; }

        public int ScanImport01SleepForMsBeforeImport { get; set; }

        public bool ScanImport01DeleteSourceProjectAfterImport { get; set; }

        public string ScanImport02WatchDir { get; set; }

        public DentalDB.DentalObjects.ScanImport02ImportMode ScanImport02WatchDirImportMode { get; set; }

        /// <summary>
        /// Extensions (".xml", ".zip") of the 3M case files taken in direct mode and by the toolbar command.
        /// </summary>
        public System.Collections.Generic.List<string> ScanImport02DirectModeExtensions { get; set; } = new System.Collections.Generic.List<string> { ".xml", ".zip" };

        public string ThreeMMappingDB { get; set; }

        public int ScanImport02SleepForMsBeforeImport { get; set; }

        public string ScanImport02BackupDirForImportedProjects { get; set; }

        public DentalDB.DentalObjects.ScanImport03ImportMode ScanImport03ImportMode { get; set; }

        public string ScanImport03WatchDir { get; set; }

        public DentalDB.DentalObjects.ScanImport03ImportMode ScanImport03WatchDirImportMode { get; set; }

        public string ScanImport03WatchDir2 { get; set; }

        public DentalDB.DentalObjects.ScanImport03ImportMode ScanImport03WatchDir2ImportMode { get; set; }

        public string TriosMappingDB { get; set; }

        private string _scanImport03BackupDirForImportedProjects;

        /// <summary>
        /// Where an imported TRIOS project's folder is moved; by default a folder in the data storage.
        /// </summary>
        public string ScanImport03BackupDirForImportedProjects
        {
            get { return _scanImport03BackupDirForImportedProjects ?? System.IO.Path.Combine(DataStoragePath, "ScanImport03Backup"); }
            set { _scanImport03BackupDirForImportedProjects = value; }
        }

        public string ScanImport04WatchDir { get; set; }

        public string E4DMappingDB { get; set; }

        public string ScanImport04BackupDirForImportedProjects { get; set; }

        public int DentalProjectAutoImportSleepForMsBeforeImport { get; set; }
        #endregion

        #region Treatment editor and start

        /// <summary>
        /// The production mode the treatment editor starts in.
        /// </summary>
        public ProductionModes DefaultProductionMode { get; set; }

        /// <summary>
        /// The stored treatment (record id) opened at start: /StartUpProjectId=id.
        /// </summary>
        public string StartupProjectId { get; set; } = CommandLineOptions.StartupProjectId;

        public bool AllowImport { get; set; }

        public bool ForceSoftwareRenderingMode { get; set; }

        /// <summary>
        /// The database file lies in the data storage folder (copied there from the program's
        /// template on first use) instead of the program's db folder.
        /// </summary>
        public bool UserCADDataDirAsDBLocation { get; set; }

        /// <summary>
        /// Database cleanup at start: CleanTreatmentFull turns on both steps below.
        /// </summary>
        public bool CleanTreatmentFull { get; set; }

        public bool CleanupTreatmentTree { get; set; }

        public bool CleanupTreatmentParameters { get; set; }

        public bool AllowFallbackToMaterialIconsFromFolder { get; set; }

        public string TreatMaterialPropertyValueAsNoSelection { get; set; }

        public string MaterialPostfixIgnoreCheckUnsetPropertyValueFor { get; set; }

        public bool TreatmentListIsClientChecked { get; set; }

        /// <summary>
        /// No language file is loaded: the texts show their translation keys.
        /// </summary>
        public bool ShowStringsUntranslated { get; set; }

        public bool UseWindowBackgroundFromStyleFirst { get; set; }

        #endregion

        #region Sharing
        public bool ShowDentalShareUploadButton { get; set; }

        /// <summary>
        /// Start the DentalShare import even when the upload configuration file is missing.
        /// </summary>
        public bool DentalShareDownloadIgnoreMissingUploadConfigFile { get; set; }

        /// <summary>
        /// The DentalShare download client (relative to the program folder).
        /// </summary>
        public string DentalShareDownloadClient { get; set; }

        public bool DentalShareIgnoreUploadPreselectionState { get; set; }

        public bool DentalShareWaitUntilNewTimeStampIsGenerated { get; set; }

        public bool DentalshareOmitNotificationForStatusUpdatesWithoutAttachment { get; set; }

        /// <summary>
        /// Watch the open job's folder for arriving transfers (.transfermetadata).
        /// </summary>
        public bool DentalShareWatchProjectDirForUpdates { get; set; }

        public bool DentalShareCheckLongTaskIsRunningBeforeUnloadingProject { get; set; }

        /// <summary>
        /// The list of FTP servers to upload to (in the configuration folder).
        /// </summary>
        public string FTPConfigFile { get; set; }

        public string FTPConfigFileFullName
        {
            get { return string.IsNullOrEmpty(FTPConfigFile) ? null : System.IO.Path.Combine(ConfigDir, FTPConfigFile); }
        }

        /// <summary>
        /// Extension of the checksum file an upload leaves in the project folder.
        /// </summary>
        public string FTPCheckSumFileExtension { get; set; } = ".md5";

        public bool FTPWarnWhenAlreadyUploaded { get; set; }
        #endregion

        #region Tooth works

        /// <summary>
        /// Short name of the work type that marks a missing tooth.
        /// </summary>
        public string MissingToothId { get; set; }

        /// <summary>
        /// A job needs a technician before it is complete.
        /// </summary>
        public bool TechnicianSelectionRequired { get; set; }

        #endregion

        #region Treatment editor: save, import and open

        /// <summary>
        /// A MushBite antagonist with work in both jaws needs one jaw of only antagonist or healthy
        /// teeth before the job is saved.
        /// </summary>
        public bool MakeScanModeValidationOnTeeth { get; set; }

        /// <summary>
        /// Offer to add the antagonist teeth when a new single-jaw job is saved.
        /// </summary>
        public bool AskForAutoCompletitionAntagonist { get; set; }

        public bool FullDentureShowSingleJawDenturesNotSupportedNotification { get; set; }

        /// <summary>
        /// Ending of the preview image written beside a saved project file (base name + postfix).
        /// </summary>
        public string TreatmentPreviewPostfix { get; set; } = "_preview";

        /// <summary>
        /// Name of the tooth-work parameter that holds a die's description (multi-die jobs).
        /// </summary>
        public string DieTextualParameterName { get; set; } = "DieDescription";

        /// <summary>
        /// The folder the projects received through DentalShare are stored in.
        /// </summary>
        public string DataStoragePathReceived { get; set; }

        /// <summary>
        /// An opened job made with an outdated material configuration is updated (after asking)
        /// instead of only being checked.
        /// </summary>
        public bool AutoUpdateOutdatedMaterialConfiguration { get; set; }

        /// <summary>
        /// Ids of the import plugins whose jobs open without the completeness warning.
        /// </summary>
        public System.Collections.Generic.List<string> CompletenessWarningDisabledPluginIds { get; set; } = new System.Collections.Generic.List<string>();

        public bool IsCompletenessWarningDisabled(string pluginId)
        {
            return CompletenessWarningDisabledPluginIds != null && CompletenessWarningDisabledPluginIds.Contains(pluginId);
        }

        #endregion

        #region Treatment list and printing

        public bool IsAadvaIOSImportEnabled { get; set; }

        /// <summary>
        /// The path template names a folder of its own for each project (purging removes only it).
        /// </summary>
        public bool IsPathTemplateProjectSpecific { get; set; }

        public bool TechnicianSelectionEnabled { get; set; }

        /// <summary>
        /// Format of a printed practice or laboratory id ("{0}" is the id).
        /// </summary>
        public string ClientIdFormat { get; set; } = "{0}";

        /// <summary>
        /// Format of a printed technician id ("{0}" is the id).
        /// </summary>
        public string TechIdFormat { get; set; } = "{0}";

        #endregion

        #region Treatment editor: new jobs and scanner imports

        /// <summary>
        /// A new job takes the practice, patient and technician of the newest stored job (at the
        /// first start) or of the job shown before.
        /// </summary>
        public bool SavePosition { get; set; }

        /// <summary>
        /// Id of the practice (of the program's own laboratory) for chairside jobs; 0: none.
        /// </summary>
        public int ChairsideClientId { get; set; }

        #endregion
    }
}
