// Replacement for the maker's MultiDiePlugin.Common library (not to be had): the search for the
// multi-die plugins installed beside the program.
using System;
using System.Collections.Generic;
using System.IO;

namespace MultiDiePlugin.Common
{
    public static class MultiDiePluginServices
    {
        private const string PluginPrefix = "MultiDiePlugin.";

        /// <summary>
        /// The plugin libraries in a folder: files named MultiDiePlugin.&lt;name&gt;.dll (the shared
        /// MultiDiePlugin.Common.dll is none), each with its name as caption; key is the full path.
        /// An unreadable folder gives no plugins, or throws when throwOnError is set.
        /// </summary>
        public static IDictionary<string, string> GetAvailableMultiDiePlugins(string directory, bool searchSubdirectories, bool throwOnError)
        {
            var plugins = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                SearchOption option = searchSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                foreach (string file in Directory.GetFiles(directory, PluginPrefix + "*.dll", option))
                {
                    string name = Path.GetFileNameWithoutExtension(file).Substring(PluginPrefix.Length);
                    if (!name.Equals("Common", StringComparison.OrdinalIgnoreCase))
                    {
                        plugins[file] = name;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                if (throwOnError)
                {
                    throw;
                }
                plugins.Clear();
            }
            return plugins;
        }
    }
}
