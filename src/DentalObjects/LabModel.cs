/*
 * Keeps the laboratories, with their practices, patients and technicians, as observable in-memory
 * lists that mirror what the DAOs store. Each Add method follows the same steps: check the name,
 * derive the next free id when none is given, reject negative or taken ids, save through the DAO,
 * then append to the list and raise PropertyChanged. Failures come back in the out text rather
 * than as exceptions. Remove methods delete in the database first and then drop the list entry.
 * The class also builds country and language pick lists from the .NET cultures, and holds the
 * switchable material configuration that treatment parameters and custom fields are read from.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using DentalConfig;
using DentalDB.Base.WorkParameters.Model.Treatment;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;

namespace DentalDB.DentalObjects
{
    /// <summary>
    /// The laboratories with their practices, patients and technicians, kept in the database.
    /// Add* report failure through the out text (empty on success); Remove* drop the entry after
    /// the caller has deleted what depends on it.
    /// </summary>
    public class LabModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Null until UpdateWorkParams is called; the WorkParams getter then falls back to
        /// WorkParamsInfo.Default.
        /// </summary>
        private WorkParamsInfo _workParams;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Loads every laboratory; the program's own laboratory (id 0) is created when missing.
        /// </summary>
        public LabModel()
        {
            // Must be filled before DefaultLaboratory is read, since that property searches this
            // list for id 0.
            LabList = new ObservableCollection<Laboratory>(DAOFactory.LaboratoryDAO.GetAll());
            if (DefaultLaboratory == null)
            {
                // Saved directly, without AddLaboratory's name and id checks, and put first in the
                // list.
                var lab = new Laboratory { LaboratoryName = "Laboratory", LaboratoryLanguage = "" };
                DAOFactory.LaboratoryDAO.Save(lab);
                LabList.Insert(0, lab);
            }
            // Country codes are the last dash-separated part of each specific culture name, e.g.
            // "de-CH" and "fr-CH" both give "CH", which Distinct merges, while "es-419" gives
            // "419" and is dropped by the two-letter filter.
            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
            CountryList = new ObservableCollection<Country>(cultures.Select(c => c.Name.Split('-').Last()).Where(n => n.Length == 2)
                .Distinct().Select(n => new Country(n)).OrderBy(c => c.FullName));
            // Cultures sharing a language, such as "de-DE" and "de-AT", give the same "de" once
            // after Distinct; codes that are not two letters are left out.
            LanguageList = new ObservableCollection<Language>(cultures.Select(c => c.TwoLetterISOLanguageName).Where(n => n.Length == 2)
                .Distinct().Select(n => new Language(n)).OrderBy(l => l.FullName));
        }

        public ObservableCollection<Laboratory> LabList { get; private set; }

        public Laboratory DefaultLaboratory
        {
            // Searched again on every read, so it follows later changes to LabList; null when no
            // laboratory has id 0.
            get { return LabList.FirstOrDefault(l => l.LaboratoryId == 0); }
        }

        public ObservableCollection<Country> CountryList { get; private set; }

        public ObservableCollection<Language> LanguageList { get; private set; }

        /// <summary>
        /// The material configuration that <see cref="TreatmentParameters"/> and
        /// <see cref="CustomInfoFields"/> come from; the default one until switched.
        /// </summary>
        public WorkParamsInfo WorkParams
        {
            get { return _workParams ?? WorkParamsInfo.Default; }
        }

        public IEnumerable<TextualTreatmentParameter> TreatmentParameters
        {
            // Queried anew on each read through a freshly created factory; empty when no factory
            // can be made.
            get { return Factory == null ? Enumerable.Empty<TextualTreatmentParameter>() : Factory.TreatmentParameterDAO.GetItems(); }
        }

        public IEnumerable<JobCustomInfoField> CustomInfoFields
        {
            get { return Factory == null ? Enumerable.Empty<JobCustomInfoField>() : Factory.JobCustomInfoFieldDAO.GetItems(); }
        }

        private Base.WorkParameters.DAO.DAOFactory Factory
        {
            // A new factory is built on every access from the current WorkParams, so a switch
            // takes effect on the next read without further steps.
            get { return WorkParams == null ? null : Base.WorkParameters.DAO.DAOFactory.CreateFromWorkParams(WorkParams); }
        }

        public void UpdateWorkParams(WorkParamsInfo workParams)
        {
            // Passing null returns to the default configuration; no change notification is raised
            // here.
            _workParams = workParams;
        }

        /// <summary>
        /// The practice of the multi-die orders: id Int32.MaxValue in the program's own laboratory
        /// (hidden from the practice lists); created on first use.
        /// </summary>
        public Practice MultiDiePractice
        {
            get
            {
                Laboratory lab = DefaultLaboratory;
                // Relies on the program's own laboratory existing, which the constructor ensures.
                Practice practice = lab.PracticeList.FirstOrDefault(p => p.PracticeId == int.MaxValue);
                if (practice == null)
                {
                    string exception;
                    practice = new Practice { PracticeId = int.MaxValue, PracticeName = "MultiDie", PracticeLanguage = "" };
                    // The non-zero id MaxValue is kept by AddPractice; any failure text is turned
                    // into an exception because this getter has no out parameter.
                    AddPractice(lab, practice, out exception);
                    if (exception.Length > 0)
                    {
                        throw new InvalidOperationException(exception);
                    }
                }
                return practice;
            }
        }

        /// <summary>
        /// The stored order with the latest date, or null.
        /// </summary>
        public DataAccess.Model.Treatment.Treatment GetNewestTreatment()
        {
            return DAOFactory.TreatmentDAO.GetNewest();
        }

        public void AddLaboratory(Laboratory lab, out string exception)
        {
            exception = string.Empty;
            if (string.IsNullOrWhiteSpace(lab.LaboratoryName))
            {
                exception = ConfigBase.Translation["ErrorLaboratoryConstraint"];
                return;
            }
            // Id 0 is reserved for the program's own laboratory: once it exists, a new laboratory
            // left at 0 gets the highest id plus one, e.g. ids 0 and 3 give 4. Without it, id 0 is
            // kept.
            if (lab.LaboratoryId == 0 && DefaultLaboratory != null)
            {
                lab.LaboratoryId = LabList.Max(l => l.LaboratoryId) + 1;
            }
            int id = lab.LaboratoryId;
            // Persist runs only when CheckId passes, thanks to short-circuiting; the laboratory
            // joins the list only after a successful save, so list and database stay in step.
            if (!CheckId(id, LabList.Any(l => l.LaboratoryId == id), out exception) || !Persist(() => DAOFactory.LaboratoryDAO.Save(lab), out exception))
            {
                return;
            }
            LabList.Add(lab);
            OnPropertyChanged("LaboratoryList");
        }

        public void AddPractice(Laboratory lab, Practice practice, out string exception)
        {
            exception = string.Empty;
            if (string.IsNullOrWhiteSpace(practice.PracticeName))
            {
                exception = ConfigBase.Translation["ErrorCustomerConstraint"];
                return;
            }
            // Trimming happens after the blank check, so a name of only spaces is rejected rather
            // than stored empty.
            practice.PracticeName = practice.PracticeName.Trim();
            practice.Laboratory = lab;
            if (practice.PracticeId == 0)
            {
                // The multi-die practice's id int.MaxValue is excluded, otherwise max plus one
                // would wrap to int.MinValue and fail the negative-id check; e.g. ids 1, 2 and
                // MaxValue give 3.
                practice.PracticeId = NextId(lab.PracticeList.Select(p => p.PracticeId).Where(i => i != int.MaxValue));
            }
            int id = practice.PracticeId;
            if (!CheckId(id, lab.PracticeList.Any(p => p.PracticeId == id), out exception) || !Persist(() => DAOFactory.PracticeDAO.Save(practice), out exception))
            {
                return;
            }
            lab.PracticeList.Add(practice);
            OnPropertyChanged("PracticeList");
        }

        public void RemovePractice(Laboratory lab, Practice practice)
        {
            // The database delete comes first; if it throws, the practice stays in the list.
            DAOFactory.PracticeDAO.DeleteWithPatients(practice);
            lab.PracticeList.Remove(practice);
            OnPropertyChanged("PracticeList");
        }

        public Patient AddPatient(Practice practice, string firstName, string lastName, out string exception)
        {
            // The public overloads all funnel into the private one, using 0 for "next free id" and
            // null for an unknown birth date.
            return AddPatient(practice, 0, firstName, lastName, null, out exception);
        }

        public Patient AddPatient(Practice practice, string firstName, string lastName, DateTime? dateOfBirth, out string exception)
        {
            return AddPatient(practice, 0, firstName, lastName, dateOfBirth, out exception);
        }

        /// <summary>
        /// A customId of 0 takes the next free id of the practice.
        /// </summary>
        public Patient AddPatient(Practice practice, int customId, string firstName, string lastName, out string exception)
        {
            return AddPatient(practice, customId, firstName, lastName, null, out exception);
        }

        private Patient AddPatient(Practice practice, int customId, string firstName, string lastName, DateTime? dateOfBirth, out string exception)
        {
            // One of the two names is enough; a null name becomes empty before trimming.
            if (string.IsNullOrWhiteSpace(firstName) && string.IsNullOrWhiteSpace(lastName))
            {
                exception = ConfigBase.Translation["DentalDB.Messages.AddAction.NameRequired"];
                return null;
            }
            var patient = new Patient
            {
                Practice = practice,
                PatientId = customId == 0 ? NextId(practice.PatientList.Select(p => p.PatientId)) : customId,
                FirstName = (firstName ?? "").Trim(),
                LastName = (lastName ?? "").Trim(),
                DateOfBirth = dateOfBirth
            };
            // On failure the patient is neither added to the list nor returned, and the out text
            // carries the reason.
            if (!CheckId(patient.PatientId, practice.PatientList.Any(p => p.PatientId == patient.PatientId), out exception) || !Persist(() => DAOFactory.PatientDAO.Save(patient), out exception))
            {
                return null;
            }
            practice.PatientList.Add(patient);
            OnPropertyChanged("PatientList");
            return patient;
        }

        public void UpdatePatient(Patient patient)
        {
            DAOFactory.PatientDAO.Update(patient);
        }

        public void RemovePatient(Practice practice, Patient patient)
        {
            // Deleted from the database before the list, so a failing delete leaves the list
            // unchanged.
            DAOFactory.PatientDAO.Delete(patient);
            practice.PatientList.Remove(patient);
            OnPropertyChanged("PatientList");
        }

        public void AddTechnician(Laboratory lab, Technician technician, out string exception)
        {
            exception = string.Empty;
            if (string.IsNullOrWhiteSpace(technician.FirstName) && string.IsNullOrWhiteSpace(technician.LastName))
            {
                exception = ConfigBase.Translation["DentalDB.Messages.AddAction.NameRequired"];
                return;
            }
            // The technician's id is tied to this laboratory before its own number is derived from
            // that laboratory's technicians.
            technician.Id.LaboratoryId = lab.LaboratoryId;
            if (technician.TechnicianId == 0)
            {
                // Numbering is per laboratory, so two laboratories can each have a technician 1.
                technician.TechnicianId = NextId(lab.TechnicianList.Select(t => t.TechnicianId));
            }
            int id = technician.TechnicianId;
            if (!CheckId(id, lab.TechnicianList.Any(t => t.TechnicianId == id), out exception) || !Persist(() => DAOFactory.TechnicianDAO.Save(technician), out exception))
            {
                return;
            }
            lab.TechnicianList.Add(technician);
            OnPropertyChanged("TechnicianList");
        }

        public void RemoveTechnician(Laboratory lab, Technician technician)
        {
            DAOFactory.TechnicianDAO.Delete(technician);
            lab.TechnicianList.Remove(technician);
            OnPropertyChanged("TechnicianList");
        }

        /// <summary>
        /// The practice that new orders get in clinician (chairside) mode, and imported projects
        /// that name none: the practice of the program's own laboratory whose id the setting
        /// ChairsideClientId gives; null while it is not set (0) or not found.
        /// </summary>
        public Practice ChairSidePractice
        {
            get
            {
                int id = Config.ApplicationSettings.ChairsideClientId;
                // Setting 0 means not configured; a configured id that matches no practice also
                // gives null.
                return id == 0 ? null : DefaultLaboratory.PracticeList.FirstOrDefault(p => p.PracticeId == id);
            }
        }

        /// <summary>
        /// The practice that every ScanImport04 (E4D) project is assigned to: the practice named
        /// "ScanImport04" of the program's own laboratory, or null before it is created.
        /// </summary>
        public Practice ScanImport04Practice
        {
            // Matched by exact name, so any practice of the program's own laboratory with that
            // name counts.
            get { return DefaultLaboratory.PracticeList.FirstOrDefault(p => p.PracticeName == ScanImport04PracticeName); }
        }

        public bool ScanImport04DummyPracticeExists()
        {
            return ScanImport04Practice != null;
        }

        /// <summary>
        /// Creates <see cref="ScanImport04Practice"/>; false with the reason in error when it cannot.
        /// </summary>
        public bool CreateScanImport04DummyPractice(out string error)
        {
            AddPractice(DefaultLaboratory, new Practice { PracticeName = ScanImport04PracticeName, PracticeLanguage = "" }, out error);
            // Success is judged only by the error text staying empty.
            return error.Length == 0;
        }

        private const string ScanImport04PracticeName = "ScanImport04";

        private static int NextId(IEnumerable<int> ids)
        {
            // DefaultIfEmpty(0) makes an empty list give 1; gaps left by removed entries are not
            // reused, e.g. ids 1 and 4 give 5.
            return ids.DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// An id must not be negative nor taken.
        /// </summary>
        private static bool CheckId(int id, bool taken, out string exception)
        {
            // The negative check wins over the taken check, and id 0 passes both.
            exception = string.Empty;
            if (id < 0)
            {
                exception = ConfigBase.Translation["ErrorPositiveIdConstraint"];
            }
            else if (taken)
            {
                exception = ConfigBase.Translation.StringFormat("DentalDB.Messages.AddAction.IdExists", id);
            }
            return exception.Length == 0;
        }

        private static bool Persist(Action save, out string exception)
        {
            exception = string.Empty;
            try
            {
                save();
            }
            catch (Exception ex)
            {
                // GetBaseException gives the innermost exception, so the message of an error
                // wrapped by the data layer reaches the user.
                exception = ex.GetBaseException().Message;
            }
            return exception.Length == 0;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // A copy of the handler is invoked so a listener unsubscribing between the null
                // check and the call does not cause a null call.
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
