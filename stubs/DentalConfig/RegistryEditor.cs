// Replacement for the maker's DentalConfig library (not to be had): values a program remembers for
// the user in the registry (HKEY_CURRENT_USER\Software\<application>).
using Microsoft.Win32;

namespace DentalConfig
{
    public class RegistryEditor
    {
        /// <summary>
        /// The folder the user last imported from; null when none is remembered.
        /// </summary>
        public string LastImportDir
        {
            get { return GetValue("LastImportDir"); }
            set { SetValue("LastImportDir", value); }
        }

        private static string KeyPath
        {
            get { return @"Software\" + ConfigBase.ApplicationSettings.CurrentApp; }
        }

        private static string GetValue(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key == null ? null : key.GetValue(name) as string;
            }
        }

        private static void SetValue(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                if (value == null)
                {
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value);
                }
            }
        }
    }
}
