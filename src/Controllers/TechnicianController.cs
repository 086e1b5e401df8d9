/*
 * Manages a laboratory's technicians for the technician dialog: listing, selecting, adding, saving
 * and removing them. Setting the laboratory refills a local observable collection from the
 * laboratory's TechnicianList. Changes to LabModel's TechnicianList are re-announced to this
 * controller's listeners. Removal first runs a database transaction that checks the technician's
 * treatments and deletes them, then removes the technician from the model, moves the selection and
 * raises NotifyEmptyListEvent once no technicians remain. PropagateTechnician broadcasts the
 * current technician through the Mediator.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DentalConfig;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.DentalObjects;
using NHibernate;
namespace DentalDB.Controllers
{
	public class TechnicianController : DentalObjects.Controllers.AbstractController
	{
		public TechnicianController(Laboratory lab, LabModel model)
		{
			CurrentLaboratory = lab;
			_model = model;
			_model.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_model_PropertyChanged);
		}

		/// <summary>
		/// Raised after a removal leaves the technician list empty.
		/// </summary>
		public delegate void NotifyEmptyList();
		public event NotifyEmptyList NotifyEmptyListEvent;
		LabModel _model;
		private Laboratory _currentLab;
		/// <summary>
		/// Created once and refilled in place, so bindings to TechnicianList keep pointing at the
		/// same collection.
		/// </summary>
		ObservableCollection<Technician> _technicianList = new ObservableCollection<Technician>();

		private Technician _currentTechnician;

		public Laboratory CurrentLaboratory
		{
			get { return _currentLab; }
			private set
			{
				_currentLab = value;
				// A null laboratory leaves the list empty.
				_technicianList.Clear();
				if (value != null)
					foreach (Technician technician in _currentLab.TechnicianList)
						_technicianList.Add(technician);
			}
		}

		private void OnNotifyEmptyList()
		{
			if (NotifyEmptyListEvent != null)
				NotifyEmptyListEvent();
		}

		public ObservableCollection<Technician> TechnicianList
		{
			get { return _technicianList; }
		}

		public Technician CurrentTechnician
		{
			get { return _currentTechnician; }
			set
			{
				_currentTechnician = value;
				OnPropertyChanged("CurrentTechnician");
			}
		}


		/// <summary>
		/// Subscribed in the constructor and relayed under the same property name, so bindings to
		/// TechnicianList refresh when the model's list changes.
		/// </summary>
		void _model_PropertyChanged(object o, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "TechnicianList")
			{
				OnPropertyChanged("TechnicianList");
			}
		}

		/// <summary>
		/// Does nothing when no technician is selected.
		/// </summary>
		internal void PropagateTechnician()
		{
			if (CurrentTechnician != null)
				Mediator.NotifyColleagues("selectTechnician", CurrentTechnician);
		}

		internal bool TechnicianWithNameExists(string firstName, string lastName)
		{
			// Compares both names exactly and case-sensitively against the laboratory's list.
			Technician technician = CurrentLaboratory.TechnicianList.FirstOrDefault(tech=> (tech.FirstName == firstName && tech.LastName == lastName));
			return technician != null ? true : false;
		}

		public void RemoveTechnician(Technician t)
		{
			if (RemoveTechnicianAll(t))
			{
				// find index of the removed technician
				int i = TechnicianList.IndexOf(t), c = TechnicianList.Count - 1;

				// remove from model
				_model.RemoveTechnician(CurrentLaboratory, t);

				// compute next technician to select
				if (c > 0)
				{
					// The next selection is chosen before the technician leaves the collection, so
					// index 1 is the item that becomes first. Example with 3 technicians (c = 2):
					// removing index 0 selects [1], removing index 2 selects [1], and removing
					// index 1 selects [0].
					if (i == 0)
						CurrentTechnician = TechnicianList[1];
					else
						if (i == c)
							CurrentTechnician = TechnicianList[c - 1];
						else
							CurrentTechnician = TechnicianList[i - 1];
				}
				else
					CurrentTechnician = null;
				

				// remove from collection
				_technicianList.Remove(t);
				// Raised explicitly because the collection was changed after the selection was
				// set.
				OnPropertyChanged("TechnicianList");
				OnPropertyChanged("CurrentTechnician");

				if (TechnicianList.Count == 0)
					OnNotifyEmptyList();
			}
		}

		/// <summary>
		/// Same transaction as for patients, keyed by the technician id and the laboratory id. A
		/// treatment whose LockedBy is set blocks the removal, and the user must confirm before the
		/// remaining treatments are deleted. Returns true only when the treatments are gone; any
		/// exception rolls back, is reported and returns false.
		/// </summary>
		private bool RemoveTechnicianAll(Technician tech)
		{
			var session = HibernateUtil.Instance.GetSession();
			ITransaction t = null;
			var res = false;
			try
			{
				t = session.BeginTransaction();
				var nbOfTreatmentInUseByUser = (long)session.CreateQuery("SELECT count(t) FROM Treatment t WHERE"
																			+ " t.Technician.Id.TechnicianId=:techId AND"
																			+ " t.Technician.Id.LaboratoryId=:labId"
																			+ " AND"
																			+ "  NOT (t.LockedBy='' OR t.LockedBy is null)")

																		   .SetParameter("techId", tech.Id.TechnicianId)
																		   .SetParameter("labId", tech.Id.LaboratoryId)
																		   .UniqueResult();
				if (nbOfTreatmentInUseByUser > 0)
				{
					string msg = ConfigBase.Translation["DentalDB.Messages.RemoveAction.Technician.EditedByOther"];
					SolverenMessageBox.Show(msg);
				}
				else
				{
					var NumberOfTreatementForThisTechnician = (long)session.CreateQuery("SELECT count(t) FROM Treatment t WHERE"
																			+ " t.Technician.Id.TechnicianId=:techId AND"
																			+ " t.Technician.Id.LaboratoryId=:labId")
																		   .SetParameter("techId", tech.Id.TechnicianId)
																		   .SetParameter("labId", tech.Id.LaboratoryId)
																		   .UniqueResult();

					bool canDelete = true;
					if (NumberOfTreatementForThisTechnician > 0)
					{
						// Choice index 0 confirms deletion; any other answer keeps the technician.
						var r = MultiMessageBox.Show("DentalDB.Messages.RemoveAction.Technician.InUse", new string[] { "DentalDB.Messages.RemoveAction.Technician.InUse.DeleteTechnician", "DentalDB.Messages.RemoveAction.Technician.InUse.KeepTechnician" });
						canDelete = r == 0;
					}

					if (canDelete)
					{
						session.Delete("from Treatment t WHERE t.Technician.Id.TechnicianId= ? AND t.Technician.Id.LaboratoryId=?",
													new object[] { tech.Id.TechnicianId, tech.Id.LaboratoryId },
													new NHibernate.Type.IType[] { NHibernate.NHibernateUtil.Int64, NHibernate.NHibernateUtil.Int64 });
						res = true;
					}
				}
				// The commit runs on every path without an exception, including the paths that
				// delete nothing.
				t.Commit();
			}
			catch (System.Exception ex)
			{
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
		/// The local list and selection change only when the model reports an empty exception
		/// string.
		/// </summary>
		public void AddTechnician(Technician t, out string exception)
		{
			_model.AddTechnician(CurrentLaboratory,  t, out exception);
			if (exception == string.Empty)
			{
				CurrentTechnician = t;
				_technicianList.Add(t);
				OnPropertyChanged("CurrentTechnician");
				OnPropertyChanged("TechnicianList");
			}
		}


		public override void MessageNotification(string message, object args)
		{
		}

		internal void SaveCurrent()
		{
			// Null names are left as null; other names are trimmed before the update.
			CurrentTechnician.LastName = CurrentTechnician.LastName != null ? CurrentTechnician.LastName.Trim() : CurrentTechnician.LastName;
			CurrentTechnician.FirstName = CurrentTechnician.FirstName != null ? CurrentTechnician.FirstName.Trim() : CurrentTechnician.FirstName;
			try
			{
				// Update errors are reported here and not rethrown, so callers cannot tell whether
				// the save succeeded.
				DAOFactory.TechnicianDAO.Update(CurrentTechnician);
			}
			catch (System.Exception ex)
			{
				ErrorReporting.HandleException(ex);
			}
		}	
	}
}
