using System.Collections.Generic;
using Microsoft.Win32;

namespace DentalDB.Utils
{
    /// <summary>
    /// A most-recently-used list of texts kept in the user's registry under one key
    /// (HKEY_CURRENT_USER\registryKey, values "0", "1", ... with "0" the most recent).
    /// </summary>
    public class HistoryManager
    {
        private readonly string _registryKey;
        private readonly int _size;
        private readonly List<string> _entries = new List<string>();

        private HistoryManager(string registryKey, int size)
        {
            _registryKey = registryKey;
            _size = size;
        }

        /// <summary>
        /// Loads the list stored under <paramref name="registryKey"/>; it keeps at most
        /// <paramref name="size"/> entries (no limit when size is 0 or less).
        /// </summary>
        public static HistoryManager Create(string registryKey, int size)
        {
            HistoryManager manager = new HistoryManager(registryKey, size);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKey))
            {
                if (key != null)
                {
                    for (int i = 0; key.GetValue(i.ToString()) is string entry; i++)
                    {
                        manager.Add(entry, false);
                    }
                }
            }
            return manager;
        }

        /// <summary>
        /// The entries, most recent first.
        /// </summary>
        public IEnumerable<string> HistoryEntries
        {
            get { return _entries.AsReadOnly(); }
        }

        /// <summary>
        /// Puts the value first; an equal earlier entry is dropped, and the oldest entries beyond the
        /// size fall off.
        /// </summary>
        public void Add(string value)
        {
            Add(value, true);
        }

        private void Add(string value, bool asMostRecent)
        {
            _entries.Remove(value);
            _entries.Insert(asMostRecent ? 0 : _entries.Count, value);
            if (_size > 0 && _entries.Count > _size)
            {
                _entries.RemoveRange(_size, _entries.Count - _size);
            }
        }

        /// <summary>
        /// Writes the entries to the registry, replacing what was stored.
        /// </summary>
        public void Save()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(_registryKey))
            {
                foreach (string name in key.GetValueNames())
                {
                    key.DeleteValue(name, false);
                }
                for (int i = 0; i < _entries.Count; i++)
                {
                    key.SetValue(i.ToString(), _entries[i]);
                }
            }
        }
    }
}
