using DentalConfig;

namespace DentalDB
{
    /// <summary>
    /// DentalDB's global configuration: its settings object and the access checks of its folders.
    /// </summary>
    public class Config : ConfigBase
    {
        private static readonly ApplicationSettingsDB _applicationSettings = new ApplicationSettingsDB();

        static Config()
        {
            ConfigBase.ApplicationSettings = _applicationSettings;
        }

        /// <summary>
        /// The program's settings; the same object as <see cref="ConfigBase.ApplicationSettings"/>.
        /// </summary>
        public static new ApplicationSettingsDB ApplicationSettings
        {
            get { return _applicationSettings; }
        }

        /// <summary>
        /// Checks that the folder of the construction (CAD) data exists or can be created, and can
        /// be written; otherwise tells the user and returns false.
        /// </summary>
        public static bool VerifyAccessRightsCADDataDir()
        {
            return VerifyAccessRights(ApplicationSettings.DataStoragePath);
        }

        /// <summary>
        /// Checks that the folder of the SQLite database file can be written.
        /// </summary>
        public static bool VerifyAccessRightsSQLiteDB(string databaseFile)
        {
            string directory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(databaseFile));
            return VerifyAccessRights(directory);
        }
    }
}
