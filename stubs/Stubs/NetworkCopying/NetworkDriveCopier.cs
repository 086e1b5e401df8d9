// Replacement for the maker's NetworkCopying library (not to be had): copies a project's files to
// a network folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Xml.Serialization;
using DentalConfig.FileFilters;

namespace NetworkCopying
{
    public static class NetworkDriveCopier
    {
        /// <summary>
        /// The user picks which of the settings file's filter groups to copy
        /// (<c>&lt;NetworkCopying&gt;&lt;FilterGroup Name="key"&gt;&lt;Filter&gt;{0}*.stl&lt;/Filter&gt;&lt;/FilterGroup&gt;…&lt;/NetworkCopying&gt;</c>,
        /// {0} = the project's name, the checksum file's name without extension); those files are
        /// copied (see <see cref="TransferFiles"/>). Throws when the copy fails.
        /// </summary>
        public static void SelectAndTransferFiles(string srcDir, string targetDir, string settingsFile, string checksumFileName, Window owner)
        {
            IEnumerable<string> files = FilterGroupSelectionDialog.Show("NetworkCopying.SelectFiles", LoadFilterGroups(settingsFile), srcDir,
                Path.GetFileNameWithoutExtension(checksumFileName), owner);
            if (files != null)
            {
                TransferFiles(srcDir, targetDir, files, checksumFileName);
            }
        }

        public static List<FilterGroup> LoadFilterGroups(string settingsFile)
        {
            using (var stream = File.OpenRead(settingsFile))
            {
                return ((NetworkCopyingSettings)new XmlSerializer(typeof(NetworkCopyingSettings)).Deserialize(stream)).FilterGroups;
            }
        }

        /// <summary>
        /// Copies the files (of <paramref name="srcDir"/>) into <paramref name="targetDir"/>, which
        /// is created, and writes the checksum file (one "MD5 *name" line per file) into both
        /// folders; the checksum file in the project folder marks the project as sent.
        /// </summary>
        public static void TransferFiles(string srcDir, string targetDir, IEnumerable<string> files, string checksumFileName)
        {
            Directory.CreateDirectory(targetDir);
            var lines = new List<string>();
            using (MD5 md5 = MD5.Create())
            {
                foreach (string file in files.Where(f => !string.Equals(Path.GetFileName(f), checksumFileName, StringComparison.OrdinalIgnoreCase)))
                {
                    string source = Path.Combine(srcDir, file);
                    File.Copy(source, Path.Combine(targetDir, Path.GetFileName(source)), true);
                    lines.Add(string.Concat(md5.ComputeHash(File.ReadAllBytes(source)).Select(b => b.ToString("x2"))) + " *" + Path.GetFileName(source));
                }
            }
            File.WriteAllLines(Path.Combine(srcDir, checksumFileName), lines);
            File.Copy(Path.Combine(srcDir, checksumFileName), Path.Combine(targetDir, checksumFileName), true);
        }
    }
}
