using System;
using DentalDB.DentalObjects;
using DentalDB.Import.Common;
using log4net;

namespace DentalDB.Trios
{
    /// <summary>
    /// Makes the watcher of a TRIOS folder for its import mode.
    /// </summary>
    public class TriosSystemWatcherFactory
    {
        private static readonly TriosSystemWatcherFactory _instance = new TriosSystemWatcherFactory();

        public static TriosSystemWatcherFactory Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Throws when the folder does not exist or the mode imports nothing.
        /// </summary>
        public AProjectFileWatcher<ProjectArrivedEventArgs> GetTriosSystemWatcher(string watchDir, ScanImport03ImportMode importMode, ILog log)
        {
            if (importMode == ScanImport03ImportMode.None)
            {
                throw new ArgumentException("Import mode None imports nothing", "importMode");
            }
            log.InfoFormat("Watching {0} for TRIOS orders ({1})", watchDir, importMode);
            return new TriosProjectFileWatcher(watchDir, importMode);
        }
    }
}
