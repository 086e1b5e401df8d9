using DentalDB.DentalObjects;

namespace DentalDB.ThreeM
{
    /// <summary>
    /// Makes the watcher of the 3M folder for its import mode.
    /// </summary>
    public class _3MSystemWatcherFactory
    {
        private static readonly _3MSystemWatcherFactory _instance = new _3MSystemWatcherFactory();

        public static _3MSystemWatcherFactory Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Null for <see cref="ScanImport02ImportMode.ManuallyOnDemand"/>; throws when the folder does not exist.
        /// </summary>
        public A3MSystemWatcher GetSystemWatcher(string watchDir, ScanImport02ImportMode importMode)
        {
            switch (importMode)
            {
                case ScanImport02ImportMode.CaseFolder:
                    return new ThreeMSystemWatcher(watchDir, null);
                case ScanImport02ImportMode.DirectMode:
                    return new ThreeMSystemWatcher(watchDir, Config.ApplicationSettings.ScanImport02DirectModeExtensions);
                default:
                    return null;
            }
        }
    }
}
