using System;
using System.Collections.Generic;
using DentalConfig;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DentalObjects;
using DentalDB.E4D.Model;
using DentalDB.Import.Common;
using DentalDB.Utils;

namespace DentalDB.E4D
{
    /// <summary>
    /// Turns an E4D case (its summary file, see <see cref="E4DProject"/>) into a job of the practice
    /// the importer gives, with the project id as imported order id.
    /// </summary>
    public class E4D2DentalProjectConverter : AScanProjectConverter
    {
        private readonly Func<Laboratory, LabModel, string, Practice> _practiceSelector;

        public E4D2DentalProjectConverter(string file, string mappingDb, Func<Laboratory, LabModel, string, Practice> practiceSelector)
            : base(file, mappingDb)
        {
            _practiceSelector = practiceSelector;
        }

        public E4DProject E4DProject { get; private set; }

        /// <summary>
        /// A summary without project id or without teeth fails (status Failed, reason in
        /// <paramref name="warnings"/>).
        /// </summary>
        public Treatment Convert(LabModel model, Laboratory lab, ref ImportStatus status, ref string warnings)
        {
            E4DProject = Read<E4DProject>(ProjectFileName);
            if (string.IsNullOrEmpty(E4DProject.ProjectId) || E4DProject.Teeth == null || E4DProject.Teeth.Count == 0)
            {
                status = ImportStatus.Failed;
                warnings = Append(warnings, ConfigBase.Translation.StringFormat("ScanImport04.IncompleteSummary", ProjectFileName));
                return null;
            }
            Practice practice = _practiceSelector(lab, model, ProjectFileName);
            if (practice == null)
            {
                status = ImportStatus.UserCancel;
                return null;
            }
            return NewTreatment(practice, E4DProject.PatientFirstName, E4DProject.PatientLastName, E4DProject.ProjectId, ImportHelper.E4D_ID, E4DProject.Notes,
                E4DProject.Teeth, ref status, ref warnings);
        }

        /// <summary>
        /// Copies the summary and the scans into the folder of the dental project file. False, with
        /// the reason's translation key in <paramref name="error"/>, when a file could not be copied;
        /// a case without scans is copied with the warning key in <paramref name="error"/>.
        /// </summary>
        public bool CopyE4DProjectFilesToDentalProject(string dentalProjectFile, ref string error, ref List<string> transferedFiles)
        {
            List<string> files = ScanFiles(ProjectDir);
            if (files.Count == 0)
            {
                error = "ScanImport04.NoScanData";
            }
            files.Add(ProjectFileName);
            string copyErrors = "";
            transferedFiles.AddRange(CopyFiles(files, dentalProjectFile, ref copyErrors));
            if (!string.IsNullOrEmpty(copyErrors))
            {
                error = "ScanImport04.CopyFailed";
                return false;
            }
            return true;
        }
    }
}
