/*
 * Watches one directory for created, deleted or renamed files that match a filter. Each change
 * raises DirectoryContentAltered with the current path, posted to the WPF dispatcher at background
 * priority. Setting Path rebuilds the watcher and raises one notification at once, even when the
 * directory is missing, so subscribers should attach before Path is set.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace DentalDB.Utils
{
    public class FileSystemWatcherWrapper
    {
        private FileSystemWatcher _watchdog;

        private string _path;

        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;
                InitializeWatchdog();
            }
        }

        public string Filter { get; private set; }

        /// <summary>
        /// Wrapper fuer FileSystemWatcher
        /// </summary>
        /// <param name="filter">z.B. *.zip</param>
        public FileSystemWatcherWrapper(string filter)
        {
            Filter = filter;
        }

        private void InitializeWatchdog()
        {
            // A missing directory still tears down any previous watcher and notifies, so listeners
            // can react to the folder being gone.
            if (!Directory.Exists(Path))
            {
                DisableWatchdog();
                _watchdog_Changed(null, null);
                return;
            }

            if (_watchdog != null)
            {
                DisableWatchdog();
            }

            // Any failure here is swallowed, and the directory is then not watched.
            try
            {
                _watchdog = new FileSystemWatcher(Path, Filter);
                _watchdog.Created += _watchdog_Changed;
                _watchdog.Deleted += _watchdog_Changed;
                _watchdog.Renamed += _watchdog_Changed;
                _watchdog.EnableRaisingEvents = true;
                _watchdog_Changed(null, null);
            }
            catch (Exception)
            {
            }
        }

        private void DisableWatchdog()
        {
            if (_watchdog == null)
            {
                return;
            }

            // Raising is switched off and handlers are detached before Dispose, so the old watcher
            // stops notifying before it is released.
            _watchdog.EnableRaisingEvents = false;
            _watchdog.Created -= _watchdog_Changed;
            _watchdog.Deleted -= _watchdog_Changed;
            _watchdog.Renamed -= _watchdog_Changed;
            _watchdog.Dispose();
            _watchdog = null;
        }

        private Action<string> _notifyDirectoryChange;
        public event Action<string> DirectoryContentAltered
        {
            add
            {
                // Lock-free add: combine onto a snapshot, and retry the CompareExchange whenever
                // another thread replaced the delegate in between.
                Action<string> _old = _notifyDirectoryChange, _assume;
                do
                {
                    _assume = _old;
                    Action<string> _new = (Action<string>)Delegate.Combine(_assume, value);
                    _old = Interlocked.CompareExchange(ref _notifyDirectoryChange, _new, _assume);
                }
                while (_old != _assume);
            }
            remove
            {
                Action<string> _old = _notifyDirectoryChange, _assume;
                do
                {
                    _assume = _old;
                    Action<string> _new = (Action<string>)Delegate.Remove(_assume, value);
                    _old = Interlocked.CompareExchange(ref _notifyDirectoryChange, _new, _assume);
                }
                while (_old != _assume);
            }
        }

        private void _watchdog_Changed(object sender, FileSystemEventArgs e)
        {
            // The local copy keeps a concurrent unsubscribe from nulling the delegate between the
            // check and the call.
            Action<string> _notifyChangesInDir = _notifyDirectoryChange;
            if (Application.Current != null && Application.Current.Dispatcher != null && _notifyChangesInDir != null)
            {
                // BeginInvoke does not block the watcher thread, and handlers run on the UI
                // thread.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    _notifyChangesInDir,
                    Path);
            }
        }
    }
}
