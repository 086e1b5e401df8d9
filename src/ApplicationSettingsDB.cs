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
    }
}
