// Replacement for the maker's DBDentalShareConnector library (not to be had): takes over the
// projects that the download client puts into the download folder, and while it runs fetches
// them there from the share folder as the download client would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace DBDentalShareConnector
{
    /// <summary>
    /// Its events come on the thread (synchronization context) that started the import.
    /// </summary>
    public class DentalShareImport : ITransferEvents
    {
        private static readonly Lazy<DentalShareImport> _instance = new Lazy<DentalShareImport>(() => new DentalShareImport());
        private Timer _timer;
        private SynchronizationContext _context;

        public static DentalShareImport Instance
        {
            get { return _instance.Value; }
        }

        public event EventHandler<DentalProjectImportedEventArgs> DentalProjectImported;

        public event EventHandler<DentalProjectImportFailedEventArgs> DentalProjectImportFailed;

        public event EventHandler<DentalProjectConflictResolvingRequiredEventArgs> DentalProjectConflictResolvingRequired;

        /// <summary>
        /// Takes over the transfers in the folder now, then each one that appears there (looked
        /// for every two seconds; a transfer's .transfermetadata is written last), among them
        /// those for the logged-in user that are fetched from the share folder. A conflict is
        /// reported once.
        /// </summary>
        public void ImportDentalProjectsFromDentalShare(string dir)
        {
            _context = SynchronizationContext.Current;
            Directory.CreateDirectory(dir);
            TransferFolder.ImportAll(dir, this);
            Stop();
            var reported = new HashSet<string>(Directory.GetDirectories(dir), StringComparer.OrdinalIgnoreCase);
            _timer = new Timer(state =>
            {
                lock (reported)
                {
                    try
                    {
                        foreach (string folder in Directory.GetDirectories(dir).Where(f => !reported.Contains(f)
                            && Directory.GetFiles(f, "*" + Model.DentalshareTransferMetadata.Extension).Any()))
                        {
                            reported.Add(folder);
                            TransferFolder.Raise(_context, () => TransferFolder.Import(dir, folder, this));
                        }
                        DentalShareHelper helper = DentalShareHelper.Instance;
                        if (helper.IsLoggedIn)
                        {
                            TransferFolder.Fetch(Config.ApplicationSettings.ServerDir, dir, helper.Partner);
                        }
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        // The folder is not reachable now; it is looked at again next time.
                    }
                }
            }, null, 2000, 2000);
        }

        internal void Stop()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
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
