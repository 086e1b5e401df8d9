// Replacement for the maker's DentalConfig library (not to be had): folder copying.
using System;
using System.Collections.Generic;
using System.IO;

namespace DentalConfig.Utils
{
    public static class FileUtil
    {
        /// <summary>
        /// Copies a folder with its sub-folders; the target is created. Files whose full path is in
        /// <paramref name="excludeFullPaths"/> are left out; an existing target file is replaced only
        /// with <paramref name="overwrite"/>, else the copy throws.
        /// </summary>
        public static void CopyFolder(string sourceDir, string targetDir, bool overwrite, HashSet<string> excludeFullPaths)
        {
            var excluded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (excludeFullPaths != null)
            {
                foreach (string path in excludeFullPaths)
                {
                    excluded.Add(Path.GetFullPath(path));
                }
            }
            Directory.CreateDirectory(targetDir);
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                if (!excluded.Contains(Path.GetFullPath(file)))
                {
                    File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), overwrite);
                }
            }
            foreach (string directory in Directory.GetDirectories(sourceDir))
            {
                if (!excluded.Contains(Path.GetFullPath(directory)))
                {
                    CopyFolder(directory, Path.Combine(targetDir, Path.GetFileName(directory)), overwrite, excludeFullPaths);
                }
            }
        }
    }
}
