// Replacement for the maker's DentalConfig library (not to be had): a named group of file name
// patterns, as the filter group files of the configuration folder hold them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace DentalConfig.FileFilters
{
    /// <summary>
    /// <c>&lt;FilterGroup Name="translation key"&gt;&lt;Filter&gt;{0}*.stl&lt;/Filter&gt;...&lt;/FilterGroup&gt;</c>.
    /// A filter is a file name pattern with the wildcards * and ?; {0} stands for the base name of
    /// the project's files (any name when none is given).
    /// </summary>
    public class FilterGroup
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("Filter")]
        public List<string> Filters { get; set; } = new List<string>();

        /// <summary>
        /// The files directly in the folder whose names match one of the filters, sorted; none when
        /// the folder does not exist.
        /// </summary>
        public List<string> GetMatchingFiles(string directory, string fileBaseName)
        {
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                return new List<string>();
            }
            List<Regex> patterns = Filters.Where(filter => !string.IsNullOrWhiteSpace(filter))
                .Select(filter => ToRegex(filter.Trim(), fileBaseName)).ToList();
            return Directory.GetFiles(directory)
                .Where(file => patterns.Any(pattern => pattern.IsMatch(Path.GetFileName(file))))
                .OrderBy(file => file, StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static Regex ToRegex(string filter, string fileBaseName)
        {
            string[] parts = filter.Split(new[] { "{0}" }, StringSplitOptions.None);
            string baseName = string.IsNullOrEmpty(fileBaseName) ? ".*" : Regex.Escape(fileBaseName);
            string pattern = string.Join(baseName, parts.Select(part => Regex.Escape(part).Replace("\\*", ".*").Replace("\\?", ".")));
            return new Regex("^" + pattern + "$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
    }
}
