// Replacement for the maker's DentalConfig library (not to be had): the configuration base that
// holds the translation, icons, colours, cultures and the application settings of a program.
using System;
using System.IO;

namespace DentalConfig
{
    /// <summary>
    /// Global configuration of a dental application. Programs derive their own Config class from it.
    /// </summary>
    public class ConfigBase
    {
        private static ApplicationSettingsProviderBase _applicationSettings;

        public static Translation Translation { get; } = new Translation();

        public static IconProvider Icon { get; } = new IconProvider();

        public static ColorParams ColorParams { get; } = new ColorParams();

        public static CultureProvider CultureProvider { get; } = new CultureProvider();

        /// <summary>
        /// Values remembered for the user in the registry.
        /// </summary>
        public static RegistryEditor RegistryEditor { get; } = new RegistryEditor();

        /// <summary>
        /// The settings of the running program; a derived Config sets its own settings object here.
        /// </summary>
        public static ApplicationSettingsProviderBase ApplicationSettings
        {
            get { return _applicationSettings ?? (_applicationSettings = new ApplicationSettingsProviderBase()); }
            protected set { _applicationSettings = value; }
        }

        public static bool Is64Bit
        {
            get { return Environment.Is64BitProcess; }
        }

        /// <summary>
        /// Set once the program has begun to shut down without waiting for its windows.
        /// </summary>
        public static bool HasHardShutdownStarted { get; set; }

        /// <summary>
        /// When <paramref name="path"/> lies in <paramref name="basePath"/> (or is it), rewrites it
        /// relative to basePath and returns true; otherwise leaves it as it is and returns false.
        /// Case and the kind of separator do not matter.
        /// </summary>
        public static bool MakePathRelativeTo(ref string path, string basePath)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(basePath))
            {
                return false;
            }
            char[] separators = { '\\', '/' };
            string trimmedBase = basePath.TrimEnd(separators);
            if (!path.StartsWith(trimmedBase, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (path.Length == trimmedBase.Length)
            {
                path = "";
                return true;
            }
            if (Array.IndexOf(separators, path[trimmedBase.Length]) < 0)
            {
                return false;
            }
            path = path.Substring(trimmedBase.Length).TrimStart(separators);
            return true;
        }

        /// <summary>
        /// Checks that the configuration folder can be written; shows a message when it cannot.
        /// </summary>
        public static bool VerifyAccessRightsConfigDir()
        {
            return VerifyAccessRights(ApplicationSettings.ConfigDir);
        }

        /// <summary>
        /// Checks that a folder exists (it is created if not) and that a file can be written in it.
        /// </summary>
        public static bool VerifyAccessRights(string directory)
        {
            try
            {
                Directory.CreateDirectory(directory);
                string probe = Path.Combine(directory, "~access_" + Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return true;
            }
            catch (Exception ex)
            {
                SolverenMessageBox.Show(Translation.StringFormat("NoAccessRights", directory, ex.Message), Translation["Error.Title"]);
                return false;
            }
        }
    }
}
