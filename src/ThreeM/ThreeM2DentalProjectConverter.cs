using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DentalConfig.Utils;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DentalObjects;
using DentalDB.Import.Common;
using DentalDB.ThreeM.Model;
using DentalDB.Utils;

namespace DentalDB.ThreeM
{
    /// <summary>
    /// Turns a 3M case (see <see cref="ThreeMProject"/>; a zip archive is unpacked beside itself)
    /// into a job: the case's practice, the project id as imported order id.
    /// </summary>
    public class ThreeM2DentalProjectConverter : AScanProjectConverter
    {
        private readonly Func<Laboratory, LabModel, string, Practice> _practiceSelector;

        public ThreeM2DentalProjectConverter(string file, string mappingDb)
            : this(file, mappingDb, null)
        {
        }

        public ThreeM2DentalProjectConverter(string file, string mappingDb, Func<Laboratory, LabModel, string, Practice> practiceSelector)
            : base(file, mappingDb)
        {
            _practiceSelector = practiceSelector;
        }

        public ThreeMProject ThreeMProject { get; private set; }

        /// <summary>
        /// Throws <see cref="_3MImportScanDataFormatDetectionError"/> for a case without scans and
        /// <see cref="_3MImportNonUniquePracticeException"/> for an ambiguous or unknown practice without
        /// selector, <see cref="_3MImportException"/> for an unreadable case.
        /// </summary>
        public Treatment Convert(LabModel model, Laboratory lab, ref ImportStatus status, ref string warnings)
        {
            string source = ProjectFileName;
            if (string.Equals(Path.GetExtension(source), ".zip", StringComparison.OrdinalIgnoreCase))
            {
                string dir = Unpack(source, Path.Combine(Path.GetDirectoryName(source), Path.GetFileNameWithoutExtension(source)));
                ProjectFileName = Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories).FirstOrDefault();
                if (ProjectFileName == null)
                {
                    ProjectFileName = source;
                    throw new _3MImportException("No case file in " + source);
                }
                RemoveDirectSource(source);
            }
            try
            {
                ThreeMProject = Read<ThreeMProject>(ProjectFileName);
            }
            catch (InvalidOperationException e)
            {
                // The serializer's answer to a case file that is not the expected XML.
                throw new _3MImportException(e.GetExceptionMessageIncludingInnerExceptions());
            }
            if (string.IsNullOrEmpty(ThreeMProject.ProjectId))
            {
                throw new _3MImportException("No project id in " + ProjectFileName);
            }
            if (ScanFiles(ProjectDir).Count == 0)
            {
                throw new _3MImportScanDataFormatDetectionError(ProjectDir);
            }
            Func<Practice> chooseOne = _practiceSelector == null ? (Func<Practice>)null : () => _practiceSelector(lab, model, ThreeMProject.Practice);
            Practice practice = FindPractice(lab, ThreeMProject.Practice, chooseOne, () => new _3MImportNonUniquePracticeException(ThreeMProject.Practice));
            if (practice == null)
            {
                status = ImportStatus.UserCancel;
                return null;
            }
            return NewTreatment(practice, ThreeMProject.PatientFirstName, ThreeMProject.PatientLastName, ThreeMProject.ProjectId, ImportHelper.THREEM_ID, ThreeMProject.Notes,
                ThreeMProject.Teeth, ref status, ref warnings);
        }

        /// <summary>
        /// Copies the case file and its scans into the folder of the dental project file.
        /// </summary>
        public void CopyThreeMProjectFilesToDentalProject(string dentalProjectFile, ref string errors, ref List<string> transferedFiles)
        {
            List<string> files = ScanFiles(ProjectDir);
            files.Add(ProjectFileName);
            transferedFiles.AddRange(CopyFiles(files, dentalProjectFile, ref errors));
        }
    }
}
