/*
 * Rewrites project name references inside XML metadata files, for when a project gets a new name
 * and directory. The public method keeps only the paths whose extension matches one of the listed
 * metadata extensions. It loads each of them as XML, walks every element recursively and saves the
 * file back. Failures are not thrown: each one adds a translated line to the out message, which is
 * empty when every file succeeds.
 */
using DentalConfig;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace DentalDB.Utils
{
    public static class MetaDataFileManager
    {
        /// <summary>
        /// Backs MetaDataFileExtensions, which hands out a read-only wrapper so callers cannot
        /// change which files get rewritten.
        /// </summary>
        static List<string> _metaDataFileExtensions = new List<string>()
        {
            ".constructionInfo",
            ".modelInfo",
            ".scanInfo"
        };

        public static IList<string> MetaDataFileExtensions
        {
            get { return _metaDataFileExtensions.AsReadOnly(); }
        }

        public static void ReplaceProjectNameReferencesInMetaDataFiles(string oldProjectName, 
                                                                       string newProjectName,
                                                                       string newProjectDir,
                                                                       IList<string> files,
                                                                       out string message)
        {
            // Deferred query, so the filter runs as the loop enumerates, and paths with other
            // extensions are skipped without any message.
            var relevantFiles = files.Where(f => IsMetaDataFile(f));

            StringBuilder messageSb = new StringBuilder();

            foreach (var metaDataFile in relevantFiles)
            {
                // A file that fails to load, rewrite or save is reported, and the loop goes on
                // with the next file.
                try
                {
                    var xdoc = XDocument.Load(metaDataFile);

                    ReplaceProjectNameReferencesRec(xdoc.Elements(), oldProjectName, newProjectName, newProjectDir);

                    // Saves in place even when no element matched, so every metadata file in the
                    // list is rewritten.
                    xdoc.Save(metaDataFile);
                }
                catch (Exception e)
                {
                    messageSb.AppendLine(ConfigBase.Translation.StringFormat("UpdateMetaDataFileFailed", metaDataFile, e.Message));
                }
            }

            message = messageSb.ToString();
        }

        private static bool IsMetaDataFile(string file)
        {
            return MetaDataFileExtensions.Any(ex => ex.Equals(Path.GetExtension(file), StringComparison.InvariantCultureIgnoreCase));
        }

        private static void ReplaceProjectNameReferencesRec(IEnumerable<XElement> elements, string oldProjectName, string newProjectName, string newProjectDir)
        {
            foreach (XElement element in elements)
            {
                // Only leaf elements with text are checked, and only when that text holds the old
                // name in any letter case. For ProjectName and ProjectDir the whole value is
                // replaced, not just the matching part: with old name "Case7", a ProjectDir of
                // "C:\data\case7" becomes newProjectDir as a whole.
                if (element.HasElements == false &&
                    element.IsEmpty == false &&
                    element.Value.ToLowerInvariant().Contains(oldProjectName.ToLowerInvariant()))
                {
                    // Matches the local element name in any case, so an XML namespace prefix or a
                    // different capitalisation still hits these cases.
                    switch (element.Name.LocalName.ToLowerInvariant())
                    {
                        case ("projectname"):
                            element.Value = newProjectName;
                            break;
                        case ("projectdir"):
                            element.Value = newProjectDir;
                            break;
                        case ("filename"):
                            // The old name is replaced in any letter case, as the check above
                            // finds it: with old name "P1", "p1_x.stl" becomes "<new>_x.stl".
                            element.Value = Regex.Replace(element.Value, Regex.Escape(oldProjectName), m => newProjectName, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

                            break;
                        default:
                            break;

                    }
                }

                // Descends into child elements after the element itself is handled, so the
                // recursion goes as deep as the XML nesting.
                ReplaceProjectNameReferencesRec(element.Elements(), oldProjectName, newProjectName, newProjectDir);
            }
        }
    }
}
