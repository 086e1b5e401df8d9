// Replacement for the maker's DentalConfig library (not to be had): a button of the program that
// works with a configuration file of its own.
using System.IO;

namespace DentalConfig
{
    public class ConfigFileButton
    {
        /// <summary>
        /// The button's configuration file; a relative name lies in the configuration folder.
        /// </summary>
        public string ConfigFile { get; set; }

        public string ConfigFileFullName
        {
            get
            {
                if (string.IsNullOrEmpty(ConfigFile))
                {
                    return null;
                }
                return Path.Combine(ConfigBase.ApplicationSettings.ConfigDir, ConfigFile);
            }
        }

        public bool IsConfigFilePresent()
        {
            return ConfigFileFullName != null && File.Exists(ConfigFileFullName);
        }
    }
}
