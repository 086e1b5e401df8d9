/*
 * Raises ProjectUpdated with the full path of each new file matching *.transfermetadata in one
 * directory. The constructor only sets up the watcher, so nothing is reported until Start is
 * called. Stop disposes the watcher, and a later Start builds a fresh one on the same directory.
 */
namespace DentalDB.Utils
{
    using System;
    using System.IO;

    public class LocalDentalshareWatcher
    {
        public event Action<string> ProjectUpdated;

        private string _watchDir;
        private FileSystemWatcher _fileWatcher;

        public LocalDentalshareWatcher(string watchDir)
        {
            if (string.IsNullOrEmpty(watchDir))
            {
                throw new ArgumentException();
            }

            _watchDir = watchDir;
            _fileWatcher = new FileSystemWatcher(watchDir, "*.transfermetadata");
            _fileWatcher.Created += OnFileCreated;
        }

        private void OnFileCreated(object sender, FileSystemEventArgs e)
        {
            // Drops events that still arrive from a watcher already switched off by Stop.
            if (((FileSystemWatcher)sender).EnableRaisingEvents == false)
            {
                return;
            }

            // Copied to a local so that a subscriber removed between the check and the call cannot
            // leave a null delegate to invoke.
            var handler = ProjectUpdated;
            if (handler != null)
            {
                handler(e.FullPath);
            }
        }

        public void Start()
        {
            // Stop released the watcher; a new one takes its place.
            if (_fileWatcher == null)
            {
                _fileWatcher = new FileSystemWatcher(_watchDir, "*.transfermetadata");
                _fileWatcher.Created += OnFileCreated;
            }
            _fileWatcher.EnableRaisingEvents = true;
        }

        public void Stop()
        {
            if (_fileWatcher != null)
            {
                _fileWatcher.EnableRaisingEvents = false;
                _fileWatcher.Dispose();
                _fileWatcher = null;
            }
        }
    }
}
