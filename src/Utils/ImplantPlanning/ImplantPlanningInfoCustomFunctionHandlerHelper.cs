/*
 * Singleton filter helper for implant planning files. Input filtering and display names go to
 * ImplantPlanningInfoHelper, and dependent files of an implant plan are trimmed so that only
 * planning reports for the plan's own jaw remain.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DentalConfig.FileFilters;


namespace DentalDB.Utils.ImplantPlanning
{
    public class ImplantPlanningInfoCustomFunctionHandlerHelper : IFilterCustomFunctionHandlerHelper
    {
        private static volatile ImplantPlanningInfoCustomFunctionHandlerHelper _instance = null;
        private static object _lock = new object();

        /// <summary>
        /// Double-checked locking: the volatile field lets the unlocked read see a fully built
        /// instance, and the second check under the lock stops two threads from both creating one.
        /// </summary>
        public static ImplantPlanningInfoCustomFunctionHandlerHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                            _instance = new ImplantPlanningInfoCustomFunctionHandlerHelper();
                    }
                }
                return _instance;
            }
        }


        /// <summary>
        /// Both patterns are case-sensitive, so only lowercase upperjaw or lowerjaw is recognised;
        /// the report pattern must end the file name.
        /// </summary>
        static readonly Regex _jawMatcher = new Regex("(?<jaw>upper|lower)jaw", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        static readonly Regex _planningReportForJawMatcher = new Regex("planningReport-(upper|lower)jaw-implantplan$", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        public IEnumerable<string> FilterInputFiles(IEnumerable<string> files)
        {
            return ImplantPlanningInfoHelper.FilterInputFiles(files);
        }

        public string GetHumanReadableName(string filename)
        {
            return ImplantPlanningInfoHelper.GetHumanReadableName(filename);
        }
        public IEnumerable<string> FilterDependentFiles(string inputFile, IEnumerable<string> dependentFiles)
        {
            // A null input or a file other than an implant plan returns the dependent files
            // unchanged, not as a new list.
            if (inputFile == null || dependentFiles == null)
                return dependentFiles;

            string inputFileExtension = Path.GetExtension(inputFile);
            //only worry about files referenced by implant plans
            if (!string.Equals(inputFileExtension, KnownExtensions.ImplantPlanningExtension, System.StringComparison.InvariantCultureIgnoreCase))
                return dependentFiles;

            // The jaw is searched for in the whole path. For a plan named case-upperjaw.ext,
            // reports named planningReport-lowerjaw-implantplan are dropped and upper reports are
            // kept. With no jaw in the name, reports for both jaws are dropped.
            var match = _jawMatcher.Match(inputFile);
            if (!match.Success)
                return dependentFiles.Where(f => !_planningReportForJawMatcher.IsMatch(Path.GetFileNameWithoutExtension(f))).ToList();
            

            string jaw = match.Groups["jaw"].Value.ToLowerInvariant();
            string oppositeJaw = string.Equals(jaw, "upper") ? "lowerjaw" : "upperjaw";
            var regex = string.Format("planningReport-{0}-implantplan$",oppositeJaw);
            return dependentFiles.Where(f => !System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileNameWithoutExtension(f),regex)).ToList();
        }

        public bool RequiresExternalInputFile { get { return true; } }
    }
}
