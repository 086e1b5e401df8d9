using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DentalConfig;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DentalObjects;

namespace DentalDB.Persister.Loader
{
    /// <summary>
    /// Loads a standard dental project as a job of this database: the lab is chosen by the caller,
    /// the client, patient and technician are found by name in it (client and patient are created
    /// when missing), and the project's material configuration is used when it is the default one.
    /// </summary>
    public class DentalProjectLoader
    {
        private LabModel _labModel;

        /// <summary>
        /// Gives the material configuration when the project's is not the default one.
        /// </summary>
        public Func<WorkParamsInfo> MaterialConfigurationSelector { get; set; }

        public Treatment LoadTreatment(string file, Func<DentalProjectImportInfos, Laboratory> labChooser, Func<DateTime, PracticeIdentifier, long, Treatment> findExisting,
            Laboratory defaultLab, ref string errMsg)
        {
            return LoadTreatment(file, labChooser, findExisting, defaultLab, false, false, false, ref errMsg);
        }

        /// <summary>
        /// Returns null, with the reason in <paramref name="errMsg"/>, when the project cannot be
        /// taken; warnings are appended to <paramref name="errMsg"/> too. A stored patient of the
        /// project's id whose name or date of birth differ throws, unless the update is forced.
        /// </summary>
        public Treatment LoadTreatment(string file, Func<DentalProjectImportInfos, Laboratory> labChooser, Func<DateTime, PracticeIdentifier, long, Treatment> findExisting,
            Laboratory defaultLab, bool runInBackground, bool forcePatientNameUpdate, bool forcePatientDateOfBirthUpdate, ref string errMsg)
        {
            XElement root = DentalProjectLoadHelper.LoadRoot(file);
            Treatment t = DentalProjectLoadHelper.ReadTreatment(root);
            Practice projectPractice = DentalProjectLoadHelper.ReadPractice(root);
            if (projectPractice == null || string.IsNullOrWhiteSpace(projectPractice.PracticeName))
            {
                errMsg = Append(errMsg, ConfigBase.Translation["DentalDB.Import.Error.NoClient"]);
                return null;
            }

            var infos = new DentalProjectImportInfos { DentalProjectUri = file };
            Laboratory lab = (labChooser == null ? null : labChooser(infos)) ?? defaultLab;
            if (lab == null)
            {
                errMsg = Append(errMsg, ConfigBase.Translation["DentalDB.Import.Error.NoLaboratory"]);
                return null;
            }

            string error;
            t.Practice = lab.PracticeList.FirstOrDefault(p => string.Equals(p.PracticeName, projectPractice.PracticeName, StringComparison.CurrentCultureIgnoreCase));
            if (t.Practice == null)
            {
                projectPractice.PracticeId = 0;
                projectPractice.IsDataCompletionRequired = true;
                LabModel.AddPractice(lab, projectPractice, out error);
                if (!string.IsNullOrEmpty(error))
                {
                    errMsg = Append(errMsg, error);
                    return null;
                }
                t.Practice = projectPractice;
            }

            t.Patient = FindOrAddPatient(t.Practice, DentalProjectLoadHelper.ReadPatient(root), forcePatientNameUpdate, forcePatientDateOfBirthUpdate, ref errMsg);

            string technicianFirst = DentalProjectLoadHelper.ReadAttribute(root, "Technician", "FirstName");
            string technicianLast = DentalProjectLoadHelper.ReadAttribute(root, "Technician", "LastName");
            if (technicianFirst != null || technicianLast != null)
            {
                t.Technician = lab.TechnicianList.FirstOrDefault(x => x.FirstName == technicianFirst && x.LastName == technicianLast);
                if (t.Technician == null)
                {
                    errMsg = Append(errMsg, ConfigBase.Translation.StringFormat("DentalDB.Import.Warning.UnknownTechnician", technicianFirst + " " + technicianLast));
                }
            }

            string hash = DentalProjectLoadHelper.ReadAttribute(root, "MaterialConfiguration", "Hash");
            if (WorkParamsInfo.Default != null && (hash == null || hash == WorkParamsInfo.Default.Hash))
            {
                t.WorkParamsInfo = WorkParamsInfo.GetDefaultCopy();
            }
            else
            {
                t.WorkParamsInfo = MaterialConfigurationSelector == null ? WorkParamsInfo.GetDefaultCopy() : MaterialConfigurationSelector();
            }
            t.UpdateWorkParams();

            // A project without GUID is matched with the stored job of its date, tray number and lab.
            if (t.ProjectGUID == null && findExisting != null)
            {
                Treatment existing = findExisting(t.Date, t.Practice.Id, t.TrayNo);
                if (existing != null)
                {
                    t.RecordId = existing.RecordId;
                }
            }
            if (infos.IsProjectImportedFromCadDataAndShallBeHandledAsLocallyCreated)
            {
                t.EnforceHandleAsLocal = true;
                t.ImportedFromPath = null;
            }
            else if (string.IsNullOrEmpty(t.ImportedFromPath))
            {
                t.ImportedFromPath = file;
            }
            return t;
        }

        private LabModel LabModel
        {
            get { return _labModel ?? (_labModel = new LabModel()); }
        }

        private Patient FindOrAddPatient(Practice practice, Patient projectPatient, bool forceName, bool forceDateOfBirth, ref string errMsg)
        {
            if (projectPatient == null)
            {
                return null;
            }
            Patient stored = projectPatient.PatientId > 0 ? practice.PatientList.FirstOrDefault(p => p.PatientId == projectPatient.PatientId) : null;
            if (stored != null)
            {
                if (stored.FirstName != projectPatient.FirstName || stored.LastName != projectPatient.LastName)
                {
                    if (!forceName)
                    {
                        throw new PatientNameMismatchException(ConfigBase.Translation.StringFormat("DentalProjectImport.LocalPatientNameDiffers",
                            stored.FirstName + " " + stored.LastName, projectPatient.FirstName + " " + projectPatient.LastName));
                    }
                    stored.FirstName = projectPatient.FirstName;
                    stored.LastName = projectPatient.LastName;
                    LabModel.UpdatePatient(stored);
                }
                if (projectPatient.DateOfBirth != null && stored.DateOfBirth != projectPatient.DateOfBirth)
                {
                    if (!forceDateOfBirth)
                    {
                        throw new PatientDateOfBirthMismatchException(ConfigBase.Translation.StringFormat("DentalProjectImport.LocalPatientDateOfBirthDiffers",
                            stored.DateOfBirth, projectPatient.DateOfBirth));
                    }
                    stored.DateOfBirth = projectPatient.DateOfBirth;
                    LabModel.UpdatePatient(stored);
                }
                return stored;
            }
            stored = practice.PatientList.FirstOrDefault(p => p.FirstName == projectPatient.FirstName && p.LastName == projectPatient.LastName);
            if (stored != null)
            {
                return stored;
            }
            string error;
            stored = LabModel.AddPatient(practice, projectPatient.FirstName, projectPatient.LastName, projectPatient.DateOfBirth, out error);
            if (!string.IsNullOrEmpty(error))
            {
                errMsg = Append(errMsg, error);
            }
            return stored;
        }

        internal static string Append(string text, string line)
        {
            return string.IsNullOrEmpty(text) ? line : text + Environment.NewLine + line;
        }
    }
}
