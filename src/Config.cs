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
    }
}
