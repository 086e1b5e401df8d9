/*
 * Manages the patient list of one practice for the patient dialog: adding, filtering, selecting,
 * saving and removing patients. Setting the practice copies its patients into a local observable
 * collection, and the UI binds to that collection and its default collection view. Add methods ask
 * LabModel to create the patient and update the local list only when the model returns an empty
 * error string. Removal first runs a database transaction that checks and deletes the patient's
 * treatments, and only then removes the patient through the model and moves the selection.
 * PropagatePatient broadcasts the selection through the Mediator, which MainController receives.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DentalConfig;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.DentalObjects;
using NHibernate;

namespace DentalDB.Controllers
{
	public class PatientController : DentalObjects.Controllers.AbstractController
	{
		private Practice _currentPractice;
		/// <summary>
		/// A copy of the practice's PatientList taken when CurrentPractice is set; adds and
		/// removals made through this controller update it alongside the model.
		/// </summary>
		private ObservableCollection<Patient> _patientList;

		private string _filter;
		private Patient _currentPatient;
		private LabModel _labModel;

		public Practice CurrentPractice
		{
			get { return _currentPractice; }
			set
			{
				_currentPractice = value;
				// The practice must not be null because its PatientList is read here. A new
				// collection replaces the old one on each set, and no change notification is
				// raised for it.
				_patientList =
					new ObservableCollection<Patient>(_currentPractice.PatientList);
			}
		}

		public Patient CurrentPatient
		{
			get { return _currentPatient; }
			set
			{
				_currentPatient = value;
				OnPropertyChanged("CurrentPatient");
			}
		}


		public ObservableCollection<Patient> PatientList
		{
			get { return _patientList; }
		}

		public string Filter
		{
			get { return _filter; }
			set
			{
				if (_filter != value)
				{
					_filter = value;
					OnPropertyChanged("Filter");
					OnFilterChanged();
				}
			}
		}

		private void OnFilterChanged()
		{
			// The default view belongs to the collection instance, so the filter applies to
			// whichever collection PatientList holds at the moment Filter changes.
			var view = System.Windows.Data.CollectionViewSource.GetDefaultView(PatientList);
			if (view != null)
			{
				view.Filter = FilterFunc;
				view.Refresh();
			}
		}

		/// <summary>
		/// Matches a case-insensitive substring of the first or last name; for example, filter "ma"
		/// keeps a patient whose last name contains "Ma". An empty or null filter keeps every
		/// patient.
		/// </summary>
		private bool FilterFunc(object obj)
		{
			var patient = (Patient)obj;
			if (string.IsNullOrEmpty(Filter))
				return true;
			return (patient.FirstName.IndexOf(Filter, System.StringComparison.CurrentCultureIgnoreCase) >= 0)
					|| (patient.LastName.IndexOf(Filter, System.StringComparison.CurrentCultureIgnoreCase) >= 0);
		}

		public PatientController(Practice p, LabModel labModel)
		{
			CurrentPractice = p;
			_labModel = labModel;
		}

		public override void MessageNotification(string message, object args)
		{
		}

		/// <summary>
		/// Success is signalled by an empty exception string from the model; any other text makes
		/// this return null and leaves the local list and selection unchanged.
		/// </summary>
		internal Patient AddPatient(int customId, string firstName, string lastName, out string exception)
		{
			Patient p = _labModel.AddPatient(CurrentPractice, customId, firstName, lastName, out exception);
			if (exception != string.Empty)
				return null;

			_patientList.Add(p);
			OnPropertyChanged("CurrentPractice");
			CurrentPatient = p;
			OnPropertyChanged("CurrentPatient");
			exception = string.Empty;
			return p;
		}

		internal bool PatientWithNameExists(string firstName, string lastName)
		{
			// Compares both names exactly and case-sensitively against the practice's own list,
			// not against the filtered view.
			Patient patient = CurrentPractice.PatientList.FirstOrDefault(pat => (pat.FirstName == firstName && pat.LastName == lastName));
			return patient != null ? true : false;
		}

		internal Patient AddPatient(string firstName, string lastName, out string exception)
		{
		   // Delegates with no date of birth.
		   return AddPatient(firstName, lastName, default(System.DateTime?),out exception);
		}

		internal Patient AddPatient(string firstName, string lastName, System.DateTime? dateOfBirth, out string exception)
		{
			exception = string.Empty;
			Patient p = _labModel.AddPatient(CurrentPractice, firstName, lastName, dateOfBirth, out exception);
			// if some errror occur
			if (exception != string.Empty)
				return null;

			_patientList.Add(p);
			
			OnPropertyChanged("CurrentPractice");
			OnPropertyChanged("PatientList");

			CurrentPatient = p;
			OnPropertyChanged("CurrentPatient");

			return p;
		}


		/// <summary>
		/// The patient is removed from the model and the local list only if RemovePatientAll
		/// returns true.
		/// </summary>
		internal void RemovePatient(Patient p)
		{
			if (RemovePatientAll(p))
			{

				// c is the last index before removal. After removal, i == 0 selects the new first
				// item; i == c selects the new last item (index c - 1); otherwise the predecessor
				// at i - 1 is selected. Example with 4 patients, removing index 2: c = 3, so
				// PatientList[1] is selected. If the removed patient was the only one (c = 0), the
				// selection is cleared.
				int i = PatientList.IndexOf(p), c = PatientList.Count - 1;
				_labModel.RemovePatient(CurrentPractice, p);
				_patientList.Remove(p);
				if (c > 0)
				{
					if (i == 0)
						CurrentPatient = PatientList[0];
					else
						if (i == c)
							CurrentPatient = PatientList[c - 1];
						else
							CurrentPatient = PatientList[i - 1];
				}
				else
					CurrentPatient = null;
				OnPropertyChanged("CurrentPatient");
			}
		}

		/// <summary>
		/// Runs in one transaction and deletes only the patient's treatments; the patient record is
		/// removed afterwards by the caller through the model. Returns true only when those
		/// treatments were deleted, or when there were none.
		/// </summary>
		private bool RemovePatientAll(Patient pat)
		{
			var session = HibernateUtil.Instance.GetSession();
			ITransaction t = null;
			var res = false;
			try
			{
				t = session.BeginTransaction();
				// The patient key has three parts (patient, practice, laboratory), and all three
				// must match. A non-empty LockedBy marks a treatment that is open for editing, and
				// any such treatment blocks the removal.
				var nbOfTreatmentInUseByUser = (long)session.CreateQuery("SELECT count(t) FROM Treatment t WHERE "
																			+ " t.Patient.Id.PatientId=:patId AND"
																			+ " t.Patient.Id.PracticeId=:practiceId AND"
																			+ " t.Patient.Id.LaboratoryId=:labId "
																			+ " AND  NOT (t.LockedBy='' OR t.LockedBy is null)")
																		   .SetParameter("practiceId", pat.Id.PracticeId)
																		   .SetParameter("labId", pat.Id.LaboratoryId)
																		   .SetParameter("patId", pat.Id.PatientId)
																		   .UniqueResult();
				if (nbOfTreatmentInUseByUser > 0)
				{
					string msg = ConfigBase.Translation["DentalDB.Messages.RemoveAction.Patient.EditedByOther"];
					SolverenMessageBox.Show(msg);
				}
				else
				{
					var numberOfTreatmentsForThisPatient = (long)session.CreateQuery("SELECT count(t) FROM Treatment t WHERE "
																			+ " t.Patient.Id.PatientId=:patId AND"
																			+ " t.Patient.Id.PracticeId=:practiceId AND"
																			+ " t.Patient.Id.LaboratoryId=:labId")
																		   .SetParameter("labId", pat.Id.LaboratoryId)
																		   .SetParameter("patId", pat.Id.PatientId)
																		   .SetParameter("practiceId", pat.Id.PracticeId)
																		   .UniqueResult();

					bool canDelete = true;
					if (numberOfTreatmentsForThisPatient > 0)
					{
						// Choice index 0 is the delete option; any other answer keeps the patient
						// and returns false.
						var r = MultiMessageBox.Show("DentalDB.Messages.RemoveAction.Patient.InUse", new string[] { "DentalDB.Messages.RemoveAction.Patient.InUse.DeletePatient", "DentalDB.Messages.RemoveAction.Patient.InUse.KeepPatient" });
						canDelete = r == 0;
					}

					if (canDelete)
					{
						session.Delete("from Treatment t WHERE t.Patient.Id.PatientId= ? AND t.Patient.Id.PracticeId= ? AND t.Patient.Id.LaboratoryId= ?",
													new object[] { pat.Id.PatientId, pat.Id.PracticeId, pat.Id.LaboratoryId },
													new NHibernate.Type.IType[] { NHibernate.NHibernateUtil.Int64, NHibernate.NHibernateUtil.Int64, NHibernate.NHibernateUtil.Int64 });
						res = true;
					}
				}
				// The commit also runs on the paths that change nothing, so that the transaction
				// is closed there too.
				t.Commit();
			}
			catch (System.Exception ex)
			{
				// On any failure the deletes are rolled back, the error is reported and false is
				// returned; the session is always closed in finally.
				if (t != null)
					t.Rollback();
				res = false;
				ErrorReporting.HandleException(ex);
			}
			finally
			{
				HibernateUtil.Instance.CloseSession();
			}
			return res;
		}

		/// <summary>
		/// MainController receives this message and sets the patient on its treatment views.
		/// </summary>
		internal void PropagatePatient(Patient p)
		{
			// send notification message
			Mediator.NotifyColleagues("selectPatient", p);
		}

		internal void SaveCurrent()
		{
			_labModel.UpdatePatient(CurrentPatient);
		}
	}
}
