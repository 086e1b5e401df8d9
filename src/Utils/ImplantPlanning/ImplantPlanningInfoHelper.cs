/*
 * Loads a project's implant planning info XML, works out which optical jaw scan and DICOM
 * registration object it uses, and exposes them to file-filter code through two custom function
 * handlers. The constructor runs Init once; Init picks the planning file, deserializes it, and
 * records for each scan the path to report and whether a renamed copy in ProjectDir must still be
 * made. Each handler pairs a source delegate, which returns the recorded path, with an async
 * target delegate, which makes the copy when needed and returns the final path. Two static helpers
 * filter file lists by the planning extension and build a display name from a planning file name.
 */
using DentalConfig;
using DentalConfig.FileFilters;
using DentalConfig.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DentalDB.Utils.ImplantPlanning
{
    public class ImplantPlanningInfoHelper
    {
        private string _ipiFileUsed;
        private ImplantPlanningInfo _ipi;
        /// <summary>
        /// Holds the original jaw scan path while a renamed copy in ProjectDir is still missing, or
        /// the existing renamed file otherwise; it stays null when loading fails or no jaw scan is
        /// named.
        /// </summary>
        private string _opticalScanFileName2Copy;
        private bool _renameAndMoveOptical;
        private string _registrationScanFileName;
        private bool _renameAndMoveRegistration;
        /// <summary>
        /// True when the registration object and the optical scan resolve to the same full path,
        /// compared case-insensitively, so the registration target yields nothing and the file is
        /// not copied twice.
        /// </summary>
        private bool _registrationScanCopyShouldBeOmitted;

        private string ProjectDir { get; set; }
        private string ProjectId { get; set; }

        /// <summary>
        /// Passing null makes Init search ProjectDir for the planning file instead of using a given
        /// one.
        /// </summary>
        public ImplantPlanningInfoHelper(string projectDir, string projectId) : this(projectDir, projectId, null)
        {
        }

        public ImplantPlanningInfoHelper(string projectDir, string projectId, string implantPlanningInfoFile)
        {
            this.ProjectDir = projectDir;
            this.ProjectId = projectId;
            this._ipiFileUsed = implantPlanningInfoFile;

            // Both properties must be set before Init, because the planning file search and the
            // renamed file names depend on them.
            Init();
        }



        public IFilterCustomFunctionHandler GetOpticalScanCustomFunctionHandler()
        {
            // The target delegate may copy files, so it should only run when copies are actually
            // wanted.
            return new DelegateFilterCustomFunctionHandler(GetOpticalScan, GetOpticalScanTarget);
        }

        public IFilterCustomFunctionHandler GetRegistrationScanCustomFunctionHandler()
        {
            return new DelegateFilterCustomFunctionHandler(GetRegistrationObject, GetRegistrationObjectTarget);
        }


        private IEnumerable<string> GetOpticalScan()
        {
            var result = new List<string>();
            if (!string.IsNullOrEmpty(_opticalScanFileName2Copy))
            {
                result.Add(_opticalScanFileName2Copy);
            }
            return result;
        }

        private async Task<List<string>> GetOpticalScanTarget()
        {
            var result = new List<string>();
            var orig = GetOpticalScan().ToList();
            if (!string.IsNullOrEmpty(_opticalScanFileName2Copy))
            {
                if (_renameAndMoveOptical)
                {
                    var newScanFileName = Path.Combine(ProjectDir, GetOpticalScanWelnodorName(_opticalScanFileName2Copy));
                    // The copy overwrites any file already at the destination, and it runs on a
                    // pool thread so callers are not blocked by file I/O.
                    await Task.Run(() => File.Copy(_opticalScanFileName2Copy, newScanFileName, true));
                    result.Add(newScanFileName);
                }
                else
                {
                    result.Add(_opticalScanFileName2Copy);
                }
            }
            return result;
        }

        private IEnumerable<string> GetRegistrationObject()
        {
            var result = new List<string>();
            if (!string.IsNullOrEmpty(_registrationScanFileName))
            {
                result.Add(_registrationScanFileName);
            }
            return result;
        }

        private async Task<List<string>> GetRegistrationObjectTarget()
        {
            var result = new List<string>();
            var orig = GetRegistrationObject().ToList();
            // An omitted registration copy gives an empty list even though the source delegate
            // still reports the path.
            if (!_registrationScanCopyShouldBeOmitted && !string.IsNullOrEmpty(_registrationScanFileName))
            {
                if (_renameAndMoveRegistration)
                {
                    var newScanFileName = Path.Combine(ProjectDir, GetRegistrationObjectWelnodorName(_registrationScanFileName));
                    await Task.Run(() => File.Copy(_registrationScanFileName, newScanFileName, true));
                    result.Add(newScanFileName);
                }
                else
                {
                    result.Add(_registrationScanFileName);
                }
            }
            return result;
        }



        private void Init()
        {
            DetermimeIPIFile2Use();

            _opticalScanFileName2Copy = null;
            _renameAndMoveOptical = false;

            _registrationScanFileName = null;
            _registrationScanCopyShouldBeOmitted = false;
            _renameAndMoveRegistration = false;

            _ipi = null;

            // When Success is false, every field keeps the reset values above, so all four
            // delegates return empty lists.
            var loadResult = XmlHelper.DeserializeFromXml<ImplantPlanningInfo>(_ipiFileUsed);
            var destinationNames = new List<string>();
            string opticalScanFullPath = null;
            if (loadResult.Success)
            {
                _ipi = loadResult.Result;

                ImplantPlanningInputFile jawObject = _ipi.FindJawScanDesignWasMadeFor();
                if (jawObject != null && !string.IsNullOrEmpty(jawObject.FileName))
                {
                    // Path.Combine keeps a rooted FileName unchanged, so relative names resolve
                    // against ProjectDir and absolute ones stay as they are.
                    opticalScanFullPath = Path.GetFullPath(Path.Combine(this.ProjectDir, jawObject.FileName));
                    string path = Path.GetDirectoryName(opticalScanFullPath);
                    string opticalScanFileOrig = Path.GetFileName(opticalScanFullPath);
                    string newOpticalScanFileName = Path.Combine(this.ProjectDir, GetOpticalScanWelnodorName(opticalScanFullPath));

                    bool newOpticalScanFileExists = File.Exists(newOpticalScanFileName);

                    // An existing renamed file is reused as is, and the flag stays false so the
                    // target delegate does not copy again.
                    if (!newOpticalScanFileExists)
                    {
                        destinationNames.Add(opticalScanFullPath);
                        _opticalScanFileName2Copy = opticalScanFullPath;
                        _renameAndMoveOptical = true;
                    }
                    else
                    {
                        destinationNames.Add(newOpticalScanFileName);
                        _opticalScanFileName2Copy = newOpticalScanFileName;
                    }

                }

                DicomRegistrationObjectInformation dicomRegistrationObjectUsed = _ipi.FindDicomRegistrationObjectUsed();
                if (dicomRegistrationObjectUsed != null && !string.IsNullOrEmpty(dicomRegistrationObjectUsed.FileName))
                {
                    string dicomRegistrationObjectFullPath = dicomRegistrationObjectUsed.FileName;
                    // A relative registration path is resolved against ProjectDir, as the jaw
                    // scan's above.
                    if (!Path.IsPathRooted(dicomRegistrationObjectFullPath))
                    {
                        dicomRegistrationObjectFullPath = Path.GetFullPath(Path.Combine(this.ProjectDir, dicomRegistrationObjectFullPath));
                    }

                    // When no jaw scan was found, opticalScanFullPath is null and this comparison
                    // is false for any registration path.
                    _registrationScanCopyShouldBeOmitted = string.Equals(opticalScanFullPath, dicomRegistrationObjectFullPath, StringComparison.InvariantCultureIgnoreCase);
                    if (_registrationScanCopyShouldBeOmitted)
                    {
                        _registrationScanFileName = dicomRegistrationObjectFullPath;
                    }
                    else
                    {

                        bool needToCopy;
                        string path = Path.GetDirectoryName(dicomRegistrationObjectFullPath);
                        string opticalScanFileOrig = Path.GetFileName(dicomRegistrationObjectFullPath);
                        string newRegistrationObjectFileName = Path.Combine(this.ProjectDir, GetRegistrationObjectWelnodorName(dicomRegistrationObjectFullPath));
                        // This follows the optical scan rule: copy only when the CT alignment file
                        // is missing from ProjectDir.
                        needToCopy = !File.Exists(newRegistrationObjectFileName);

                        if (needToCopy)
                        {
                            destinationNames.Add(dicomRegistrationObjectFullPath);
                            _registrationScanFileName = dicomRegistrationObjectFullPath;
                            _renameAndMoveRegistration = true;

                        }
                        else
                        {
                            destinationNames.Add(newRegistrationObjectFileName);
                            _registrationScanFileName = newRegistrationObjectFileName;
                        }
                    }
                }
            }
        }

        private string GetOpticalScanWelnodorName(string origName)
        {
            // For example, ProjectId "P7", a jaw that formats as "upper" and a source "scan.stl"
            // give "P7-upperjaw.stl"; only the extension of the original name is kept, and _ipi
            // must already be loaded.
            return $"{ProjectId}-{_ipi.JawThatWasUsedForPlanning}jaw{Path.GetExtension(origName)}";
        }

        private string GetRegistrationObjectWelnodorName(string origName)
        {
            // The "-CTAlignment" suffix keeps this name distinct from the optical scan's, even
            // when both files share an extension.
            return $"{ProjectId}-{_ipi.JawThatWasUsedForPlanning}jaw-CTAlignment{Path.GetExtension(origName)}";
        }

        private void DetermimeIPIFile2Use()
        {
            if(this._ipiFileUsed == null)
            {
                // Matching files are sorted descending by name, so with timestamp-prefixed names
                // the latest one comes first; with no match _ipiFileUsed stays null.
                var files = Directory.GetFiles(ProjectDir, $"*{ProjectId}*{KnownExtensions.ImplantPlanningExtension}")
                    .OrderByDescending(n => n).ToList();
                if (files.Count > 0)
                {
                    _ipiFileUsed = files[0];
                }
            }            
        }


        public static IEnumerable<string> FilterInputFiles(IEnumerable<string> files)
        {
            if(files == null)
            {
                return new List<string>();
            }
            // The extension check ignores case, and a null input gives an empty list rather than
            // throwing.
            return files.Where(f => Path.GetExtension(f).Equals(KnownExtensions.ImplantPlanningExtension, StringComparison.InvariantCultureIgnoreCase)).ToList();
        }

        public static string GetHumanReadableName(string fileName)
        {
            /*
             The implant planning info file name ist
             20160102-120334-x-upperjaw…implant_planning_info
             We construct something like "Oberkiefer-2016/01/02 12:03:34"
             based on the time in the file name (probably shown 
             in the user's format) and translations.
            */
            var dateTime = DateTime.ParseExact(
                Path.GetFileName(fileName).Substring(0, 15),
                "yyyyMMdd-HHmmss",
                CultureInfo.InvariantCulture);
            // The pattern is case-sensitive, so only lowercase "upperjaw" or "lowerjaw" is found;
            // the match selects the translation key, such as "Part.upperjaw".
            var jawName = Regex.Match(fileName, "(upper|lower)jaw", RegexOptions.CultureInvariant)
                .Value.ToLowerInvariant();
            // The "g" format prints the current culture's short date and short time, so seconds
            // are dropped; a name shorter than 15 characters or without the leading timestamp
            // makes the parsing above throw.
            return $"{ConfigBase.Translation["Part." + jawName]} - {dateTime.ToString("g")}";
        }


    }
}
