/*
 * Recognizes E4D summary files for the base folder watcher, which reports each matching file once
 * through its arrival event.
 */
using System;
using System.IO;

namespace DentalDB.E4D
{
    /// <summary>
    /// Watches for E4D summary files (summary*.xml) in case folders.
    /// </summary>
    public class E4DSystemWatcher : AE4DSystemWatcher
    {
        public E4DSystemWatcher(string watchDir)
            : base(watchDir)
        {
        }

        protected override bool IsProjectFile(string file)
        {
            string name = Path.GetFileName(file);
            // A depth above zero rejects a summary lying directly in the watched folder. Name and
            // extension are compared case-insensitively, so Case1\SUMMARY_2.XML matches with depth
            // 1.
            return Depth(file) > 0 && name.StartsWith("summary", StringComparison.OrdinalIgnoreCase) && string.Equals(Path.GetExtension(name), ".xml", StringComparison.OrdinalIgnoreCase);
        }
    }
}
