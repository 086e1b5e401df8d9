/*
 * Decides by import mode which arrived files count as iTero cases, and wraps each accepted path in
 * the event arguments the base watcher raises.
 */
using System;
using System.IO;
using DentalDB.DentalObjects;
using DentalDB.Import.Common;

namespace DentalDB.Import.iTero
{
    /// <summary>
    /// Watches the iTero folder for cases: export files <c>itero_export_*.xml</c> in case folders,
    /// or zip archives in the folder itself (<see cref="ScanImport01ImportMode.ZippedFile"/>).
    /// </summary>
    public class IteroProjectFileWatcher : AProjectFileWatcher<ProjectArrivedEventArgs>
    {
        /// <summary>
        /// Readonly, so changing the mode needs a new watcher.
        /// </summary>
        private readonly ScanImport01ImportMode _importMode;

        public IteroProjectFileWatcher(string watchDir, ScanImport01ImportMode importMode)
            : base(watchDir)
        {
            _importMode = importMode;
        }

        protected override bool IsProjectFile(string file)
        {
            string name = Path.GetFileName(file);
            // In ZippedFile mode only a .zip at Depth 0 counts; in any other mode only an export
            // XML at a Depth above 0 counts, so each mode ignores the other's files.
            if (_importMode == ScanImport01ImportMode.ZippedFile)
            {
                return Depth(file) == 0 && string.Equals(Path.GetExtension(name), ".zip", StringComparison.OrdinalIgnoreCase);
            }
            // Prefix and extension ignore case, so "ITERO_EXPORT_42.XML" passes, while
            // "itero_export_42.xml.bak" fails on its extension.
            return Depth(file) > 0 && name.StartsWith("itero_export_", StringComparison.OrdinalIgnoreCase) && string.Equals(Path.GetExtension(name), ".xml", StringComparison.OrdinalIgnoreCase);
        }

        protected override ProjectArrivedEventArgs CreateEventArgs(string projectFileName)
        {
            return new ProjectArrivedEventArgs(projectFileName);
        }
    }
}
