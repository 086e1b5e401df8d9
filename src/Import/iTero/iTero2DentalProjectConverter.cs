using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DentalConfig;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DentalObjects;
using DentalDB.Import.Common;
using DentalDB.Import.iTero.Model;
using DentalDB.Utils;
using Ionic.Zip;

namespace DentalDB.Import.iTero
{
    /// <summary>
    /// Turns an iTero case (its export file, see <see cref="iTeroProject"/>) into a job: the doctor
    /// is the practice, the case id the imported order id, the teeth the tooth works.
    /// </summary>
    public class iTero2DentalProjectConverter : AScanProjectConverter
    {
        private readonly Func<Laboratory, LabModel, Practice> _practiceSelector;
        private readonly Func<Laboratory, LabModel, string, string, Practice> _practiceCreator;

        public iTero2DentalProjectConverter(string file, string mappingDb, Func<Laboratory, LabModel, Practice> practiceSelector,
            Func<Laboratory, LabModel, string, string, Practice> practiceCreator)
            : base(file, mappingDb)
        {
            _practiceSelector = practiceSelector;
            _practiceCreator = practiceCreator;
        }

        public iTeroProject iTeroProject { get; private set; }

        /// <summary>
        /// Unpacks a zipped case beside the archive and returns its export file.
        /// </summary>
        public static string UnzipIteroProject(string zipFile)
        {
            string dir = Path.Combine(Path.GetDirectoryName(zipFile), Path.GetFileNameWithoutExtension(zipFile));
            using (ZipFile zip = ZipFile.Read(zipFile))
            {
                zip.ExtractAll(dir, ExtractExistingFileAction.OverwriteSilently);
            }
            string export = Directory.GetFiles(dir, "itero_export_*.xml", SearchOption.AllDirectories).FirstOrDefault();
            if (export == null)
            {
                throw new FileNotFoundException("No iTero export file in " + zipFile);
            }
            return export;
        }

        /// <summary>
        /// With <paramref name="postponeInteraction"/>, an ambiguous doctor name throws
        /// <see cref="IteroImportNonUniquePracticeException"/> instead of asking.
        /// </summary>
        public Treatment Convert(LabModel model, Laboratory lab, ref ImportStatus status, ref string warnings, bool postponeInteraction = false)
        {
            iTeroProject = Read<iTeroProject>(ProjectFileName);
            iTeroProject.ProjectFileName = ProjectFileName;
            iTeroProject.ProjectPath = ProjectDir;
            iTeroTreatmentData data = iTeroProject.TreatmentData ?? new iTeroTreatmentData();
            if (string.IsNullOrEmpty(data.CaseId))
            {
                status = ImportStatus.Failed;
                warnings = Append(warnings, ConfigBase.Translation.StringFormat("ScanImport01.CaseIdMissing", ProjectFileName));
                return null;
            }

            Practice practice;
            if (!postponeInteraction && _practiceCreator != null && !lab.PracticeList.Any(p => string.Equals(p.PracticeName, data.DoctorName, StringComparison.CurrentCultureIgnoreCase)))
            {
                practice = _practiceCreator(lab, model, data.DoctorName, "ScanImport01.NewPracticeAdvice");
            }
            else
            {
                Func<Practice> chooseOne = postponeInteraction || _practiceSelector == null ? (Func<Practice>)null : () => _practiceSelector(lab, model);
                practice = FindPractice(lab, data.DoctorName, chooseOne, () => new IteroImportNonUniquePracticeException(data.DoctorName, data.CaseId));
            }
            if (practice == null)
            {
                status = ImportStatus.UserCancel;
                return null;
            }
            return NewTreatment(practice, data.PatientFirstName, data.PatientLastName, data.CaseId, ImportHelper.ITERO_ID, data.Notes, iTeroProject.Teeth, ref status, ref warnings);
        }

        /// <summary>
        /// Copies the scan files the export names into the folder of the dental project file.
        /// <paramref name="transferedFiles"/> gets the copies, <paramref name="missingFiles"/> the
        /// named files not found; false when a file could not be copied (see <paramref name="errors"/>).
        /// </summary>
        public bool CopyProjectFiles(string dentalProjectFile, ref string errors, ref List<string> transferedFiles, ref List<string> missingFiles)
        {
            List<string> named = (iTeroProject.Files ?? new List<iTeroFile>()).Select(f => Path.Combine(iTeroProject.ProjectPath, f.Name)).ToList();
            missingFiles.AddRange(named.Where(f => !File.Exists(f)));
            string copyErrors = "";
            transferedFiles.AddRange(CopyFiles(named.Where(File.Exists), dentalProjectFile, ref copyErrors));
            errors = string.IsNullOrEmpty(copyErrors) ? errors : Append(errors, copyErrors);
            return string.IsNullOrEmpty(copyErrors);
        }
    }
}
