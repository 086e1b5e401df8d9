using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DentalDB.Import.Common
{
    /// <summary>
    /// Watches a folder (and its subfolders) for an importer's project files and reports each one
    /// once: those already there when started, then those that arrive.
    /// </summary>
    public abstract class AProjectFileWatcher<T> : IDisposable where T : EventArgs
    {
        private readonly HashSet<string> _reported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private FileSystemWatcher _watcher;

        /// <summary>
        /// Throws when the folder does not exist.
        /// </summary>
        protected AProjectFileWatcher(string watchDir)
        {
            if (!Directory.Exists(watchDir))
            {
                throw new DirectoryNotFoundException(watchDir);
            }
            WatchDir = watchDir;
        }

        public string WatchDir { get; private set; }

        public event EventHandler<T> ProjectArrived;

        /// <summary>
        /// Reports the project files already in the folder, then watches it.
        /// </summary>
        public void Start()
        {
            if (_watcher == null)
            {
                _watcher = new FileSystemWatcher(WatchDir) { IncludeSubdirectories = true };
                _watcher.Created += (s, e) => Arrived(e.FullPath);
                _watcher.Changed += (s, e) => Arrived(e.FullPath);
                _watcher.Renamed += (s, e) => Arrived(e.FullPath);
                _watcher.EnableRaisingEvents = true;
            }
            foreach (string file in Directory.GetFiles(WatchDir, "*", SearchOption.AllDirectories).OrderBy(f => f))
            {
                Report(file);
            }
        }

        public void Stop()
        {
            if (_watcher != null)
            {
                _watcher.EnableRaisingEvents = false;
                _watcher.Dispose();
                _watcher = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Whether the file is a project file of the importer.
        /// </summary>
        protected abstract bool IsProjectFile(string file);

        protected abstract T CreateEventArgs(string projectFileName);

        /// <summary>
        /// The file's folder below the watched folder: 0 in the watched folder itself, 1 in a case folder.
        /// </summary>
        protected int Depth(string file)
        {
            string relative = file.Substring(WatchDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length).Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return relative.Count(c => c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// A new case folder may be filled before it is watched itself, so its files are looked at too.
        /// </summary>
        private void Arrived(string path)
        {
            if (Directory.Exists(path))
            {
                foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    Report(file);
                }
                return;
            }
            Report(path);
        }

        private void Report(string file)
        {
            if (!File.Exists(file) || !IsProjectFile(file))
            {
                return;
            }
            lock (_reported)
            {
                if (!_reported.Add(file))
                {
                    return;
                }
            }
            EventHandler<T> handler = ProjectArrived;
            if (handler != null)
            {
                handler(this, CreateEventArgs(file));
            }
        }
    }
}
