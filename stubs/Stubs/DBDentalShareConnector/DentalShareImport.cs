// Replacement for the maker's DBDentalShareConnector library (not to be had): takes over the
// projects that the download client puts into the download folder.
using System;
using System.IO;
using System.Threading;

namespace DBDentalShareConnector
{
    /// <summary>
    /// Its events come on the thread (synchronization context) that started the import.
    /// </summary>
    public class DentalShareImport : ITransferEvents
    {
        private static readonly Lazy<DentalShareImport> _instance = new Lazy<DentalShareImport>(() => new DentalShareImport());
        private FileSystemWatcher _watcher;
        private SynchronizationContext _context;

        public static DentalShareImport Instance
        {
            get { return _instance.Value; }
        }

        public event EventHandler<DentalProjectImportedEventArgs> DentalProjectImported;

        public event EventHandler<DentalProjectImportFailedEventArgs> DentalProjectImportFailed;

        public event EventHandler<DentalProjectConflictResolvingRequiredEventArgs> DentalProjectConflictResolvingRequired;

        /// <summary>
        /// Takes over the transfers in the folder now, then each one that appears there (a
        /// transfer's .transfermetadata is written last).
        /// </summary>
        public void ImportDentalProjectsFromDentalShare(string dir)
        {
            _context = SynchronizationContext.Current;
            Directory.CreateDirectory(dir);
            TransferFolder.ImportAll(dir, this);
            if (_watcher != null)
            {
                _watcher.Dispose();
            }
            _watcher = new FileSystemWatcher(dir, "*" + Model.DentalshareTransferMetadata.Extension) { IncludeSubdirectories = true };
            _watcher.Created += (sender, e) =>
            {
                string folder = Path.GetDirectoryName(e.FullPath);
                if (string.Equals(Path.GetDirectoryName(folder), Path.GetFullPath(dir).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
                {
                    Raise(() => TransferFolder.Import(dir, folder, this));
                }
            };
            _watcher.EnableRaisingEvents = true;
        }

        internal void Stop()
        {
            if (_watcher != null)
            {
                _watcher.Dispose();
                _watcher = null;
            }
        }

        private void Raise(Action action)
        {
            if (_context != null && SynchronizationContext.Current != _context)
            {
                _context.Post(state => action(), null);
            }
            else
            {
                action();
            }
        }

        void ITransferEvents.OnImported(DentalProjectImportedEventArgs e)
        {
            DentalProjectImported?.Invoke(this, e);
        }

        void ITransferEvents.OnConflict(DentalProjectConflictResolvingRequiredEventArgs e)
        {
            DentalProjectConflictResolvingRequired?.Invoke(this, e);
        }

        void ITransferEvents.OnFailed(DentalProjectImportFailedEventArgs e)
        {
            DentalProjectImportFailed?.Invoke(this, e);
        }
    }
}
