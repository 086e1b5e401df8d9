/*
 * Picks out TRIOS order files by extension, according to which flags the import mode holds, and
 * turns each matching file name into event args for the base folder watcher.
 */
using System;
using System.IO;
using DentalDB.DentalObjects;
using DentalDB.Import.Common;

namespace DentalDB.Trios
{
    /// <summary>
    /// Watches a TRIOS folder for orders in case folders: order files (*.3ox) and/or order archives
    /// (*.3oxz), as the import mode says.
    /// </summary>
    public class TriosProjectFileWatcher : AProjectFileWatcher<ProjectArrivedEventArgs>
    {
        /// <summary>
        /// A flags value in which Project enables .3ox files and Archive enables .3oxz files, so
        /// both can be set together.
        /// </summary>
        private readonly ScanImport03ImportMode _importMode;

        public TriosProjectFileWatcher(string watchDir, ScanImport03ImportMode importMode)
            : base(watchDir)
        {
            _importMode = importMode;
        }

        protected override bool IsProjectFile(string file)
        {
            string extension = Path.GetExtension(file);
            // Extensions compare whole and ignore case: with only Project set, "case.3OX" matches
            // but "case.3oxz" does not, because its extension is ".3oxz".
            return ((_importMode & ScanImport03ImportMode.Project) == ScanImport03ImportMode.Project && string.Equals(extension, ".3ox", StringComparison.OrdinalIgnoreCase))
                || ((_importMode & ScanImport03ImportMode.Archive) == ScanImport03ImportMode.Archive && string.Equals(extension, ".3oxz", StringComparison.OrdinalIgnoreCase));
        }

        protected override ProjectArrivedEventArgs CreateEventArgs(string projectFileName)
        {
            return new ProjectArrivedEventArgs(projectFileName);
        }
    }
}
