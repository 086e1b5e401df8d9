using DentalDB.DentalObjects;
using DentalDB.Import.Common;

namespace DentalDB.Import.iTero
{
    /// <summary>
    /// Makes the watcher of the iTero folder for its import mode.
    /// </summary>
    public class IteroSystemWatcherFactory
    {
        private static readonly IteroSystemWatcherFactory _instance = new IteroSystemWatcherFactory();

        public static IteroSystemWatcherFactory Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Throws when the folder does not exist.
        /// </summary>
        public AProjectFileWatcher<ProjectArrivedEventArgs> GetSystemWatcher(string watchDir, ScanImport01ImportMode importMode)
        {
            return new IteroProjectFileWatcher(watchDir, importMode);
        }
    }
}
