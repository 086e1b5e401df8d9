using DentalConfig;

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
        /// The standard material configuration file; by default the one shipped in the program's db folder.
        /// </summary>
        public string WorkParamsDB
        {
            get { return _workParamsDB ?? System.IO.Path.Combine(AppDir, "db", "WorkParams.xml"); }
            set { _workParamsDB = value; }
        }

        /// <summary>
        /// Key (in <see cref="LocalWorkParamsDBList"/>) of the provider's configuration to use instead of the standard one.
        /// </summary>
        public string WorkParamsDBProviderSelected { get; set; }

        /// <summary>
        /// The local material configurations offered for selection: provider key to file.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> LocalWorkParamsDBList { get; set; } = new System.Collections.Generic.Dictionary<string, string>();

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

        #endregion
    }
}
