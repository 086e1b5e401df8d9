using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DentalDB.DentalObjects.Utils.Comparer
{
    /// <summary>
    /// A country.sort or language.sort file: the short names (one a line) in the order the lists
    /// show them, under group headers written as <c>[Group name]</c>. Blank lines and lines
    /// starting with # are skipped. A short name may stand under several groups. Names the file
    /// does not list come after the listed ones and belong to the file's last group.
    /// </summary>
    public class CountryLanguageSortFile
    {
        private readonly List<KeyValuePair<string, string>> _entries = new List<KeyValuePair<string, string>>();
        private readonly string _lastGroup = "";

        public CountryLanguageSortFile(string path)
        {
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    _lastGroup = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                _entries.Add(new KeyValuePair<string, string>(line, _lastGroup));
            }
        }

        /// <summary>
        /// Listed names by their first place in the file, the others after them by display name.
        /// </summary>
        public int Compare(string shortNameX, string fullNameX, string shortNameY, string fullNameY)
        {
            int result = IndexOf(shortNameX).CompareTo(IndexOf(shortNameY));
            return result != 0 ? result : string.Compare(fullNameX, fullNameY, StringComparison.CurrentCulture);
        }

        /// <summary>
        /// The groups the short name is listed under; the last group when it is not listed.
        /// </summary>
        public IList<string> GroupsOf(string shortName)
        {
            List<string> groups = _entries.Where(e => IsName(e.Key, shortName)).Select(e => e.Value).Distinct().ToList();
            return groups.Count > 0 ? groups : new List<string> { _lastGroup };
        }

        private int IndexOf(string shortName)
        {
            int index = _entries.FindIndex(e => IsName(e.Key, shortName));
            return index < 0 ? int.MaxValue : index;
        }

        private static bool IsName(string listed, string shortName)
        {
            return string.Equals(listed, shortName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
