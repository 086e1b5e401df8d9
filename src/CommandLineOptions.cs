using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DentalDB
{
    /// <summary>
    /// The switches of the program's command line: the check mode, the database re-creation, the
    /// project to open at start and the dental project to import. Switches are case-insensitive.
    /// </summary>
    public static class CommandLineOptions
    {
        private static readonly Regex _forceImportRegex = new Regex("^/ForceDentalProjectImport(?<loadRequired>AndLoad)?=(?<file>.*)$", RegexOptions.IgnoreCase);
        private static readonly Regex _projectIdRegex = new Regex("^/StartUpProjectId=(\\S*)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// /CheckWorkParamsDBForValidity "file": only check a material configuration file, then exit.
        /// </summary>
        public static bool CheckWorkParamsDBForValidity
        {
            get { return HasSwitch(Arguments, "/CheckWorkParamsDBForValidity"); }
        }

        /// <summary>
        /// /RecreateDatabase: (re)create the database schema, then exit.
        /// </summary>
        public static bool RecreateDatabase
        {
            get { return HasSwitch(Arguments, "/RecreateDatabase"); }
        }

        /// <summary>
        /// The id given by /StartUpProjectId=id, or an empty string.
        /// </summary>
        public static string StartupProjectId
        {
            get { return GetStartupProjectId(Arguments); }
        }

        /// <summary>
        /// The command line's arguments without the program's own path.
        /// </summary>
        private static IList<string> Arguments
        {
            get { return Environment.GetCommandLineArgs().Skip(1).ToList(); }
        }

        public static bool HasSwitch(IEnumerable<string> arguments, string name)
        {
            return arguments.Any(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
        }

        public static string GetStartupProjectId(IEnumerable<string> arguments)
        {
            foreach (var argument in arguments)
            {
                var match = _projectIdRegex.Match(argument);
                if (match.Success)
                {
                    return match.Groups[1].Value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The file given by /ForceDentalProjectImport=file or /ForceDentalProjectImportAndLoad=file,
        /// or null when there is none or it is empty; load is true for the AndLoad form.
        /// </summary>
        public static string GetDentalProjectToImport(IEnumerable<string> arguments, out bool load)
        {
            load = false;
            var match = arguments.Select(a => _forceImportRegex.Match(a)).FirstOrDefault(m => m.Success);
            if (match == null || match.Groups["file"].Length == 0)
            {
                return null;
            }
            load = match.Groups["loadRequired"].Success;
            return match.Groups["file"].Value;
        }

        /// <summary>
        /// <see cref="GetDentalProjectToImport(IEnumerable{string}, out bool)"/> of this program's command line.
        /// </summary>
        public static string GetDentalProjectToImport(out bool load)
        {
            return GetDentalProjectToImport(Arguments, out load);
        }
    }
}
