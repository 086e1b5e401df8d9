/*
 * Manages a laboratory's practices for the practice dialog: listing, selecting, adding, saving and
 * removing them, and exposing country and language lists from LabModel. The constructor copies the
 * laboratory's PracticeList into a local observable collection and relays the model's PracticeList
 * changes. Removal runs a database transaction that checks a practice's treatments and deletes
 * them together with its custom work definitions, then updates the local list and the model, moves
 * the selection and raises NotifyEmptyListEvent once the list is empty. AddPractice and
 * PropagatePractice broadcast the current practice through the Mediator.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using DentalConfig;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.DentalObjects;
using NHibernate;

namespace DentalDB.DentalObjects.Controllers
{
	public class PracticeController : AbstractController
	{
		public delegate void NotifyEmptyList();
		public event NotifyEmptyList NotifyEmptyListEvent;
		LabModel _model;
		private Laboratory _currentLab;
		ObservableCollection<Practice> _practiceList;
		private Practice _currentPractice;

		public Laboratory CurrentLab
		{
			get { return _currentLab; }
			set { _currentLab = value; }
		}

		private void OnNotifyEmptyList()
		{
			if (NotifyEmptyListEvent != null)
				NotifyEmptyListEvent();
		}
		
		
		public PracticeController(Laboratory lab, LabModel model)
		{
			_model = model;
			CurrentLab = lab;
			// A snapshot of the laboratory's list; later additions and removals through this
			// controller update it alongside the model.
			_practiceList = new ObservableCollection<Practice>(lab.PracticeList);
			_model.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_model_PropertyChanged);
		}

		public ObservableCollection<Practice> PracticeList
		{
			get { return _practiceList; }
		}

		public Practice CurrentPractice
		{
			get { return _currentPractice; }
			set
			{
				// Notifies only on an actual change, so RemovePractice raises the notification
				// again itself.
				if (_currentPractice != value)
				{
					_currentPractice = value;
					OnPropertyChanged("CurrentPractice");
				}
			}
		}

		/// <summary>
		/// A model PracticeList change also refreshes CurrentLab, whose practices are reached
		/// through the laboratory.
		/// </summary>
		void _model_PropertyChanged(object o, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "PracticeList")
			{
				OnPropertyChanged("PracticeList");
				OnPropertyChanged("CurrentLab");
			}
		}

		public void RemovePractice(Practice p)
		{
			if (RemovePracticeAll(p))
			{
				// find index of the removed practice
				int i = PracticeList.IndexOf(p), c = PracticeList.Count - 1;
				// Unlike the technician version, the item is removed before the next selection is
				// chosen. Example with 3 practices (c = 2): removing index 1 leaves two items and
				// selects [0]; removing index 2 (i == c) selects [1]; removing index 0 selects the
				// new [0].
				PracticeList.RemoveAt(i);
				
				// remove from model
				_model.RemovePractice(CurrentLab, p);
				
				// compute next practice to select
				if (c > 0)
				{
					if (i == 0)
						CurrentPractice = PracticeList[0];
					else
						if (i == c)
							CurrentPractice = PracticeList[c - 1];
						else
							CurrentPractice = PracticeList[i - 1];
				}
				else
					CurrentPractice = null;

				// Raised explicitly because the setter stays silent when the selection did not
				// change, for example from null to null.
				OnPropertyChanged("CurrentPractice");
				if (PracticeList.Count == 0)
					OnNotifyEmptyList();
			}
		}

		/// <summary>
		/// Transaction keyed by practice id and laboratory id. Any treatment with LockedBy set
		/// blocks the removal; otherwise the user confirms if treatments exist. Both treatments and
		/// custom work definitions are deleted, and true is returned only then. Any exception rolls
		/// back, is reported and returns false; the session is closed in finally.
		/// </summary>
		private bool RemovePracticeAll(Practice p)
		{
			var session = HibernateUtil.Instance.GetSession();
			ITransaction t = null;
			var res = false;
			try
			{
				t = session.BeginTransaction();
				var nbOfTreatmentInUseByUser = (long)session.CreateQuery
																	("SELECT count(t) FROM Treatment t WHERE"
																	+ " t.Practice.Id.PracticeId=:practiceId AND"
																	+ " t.Practice.Id.LaboratoryId=:labId"
																	+ " AND"
																	+ "  NOT (t.LockedBy='' OR t.LockedBy is null)")

															.SetParameter("practiceId", p.Id.PracticeId)
															.SetParameter("labId", p.Id.LaboratoryId)
															.UniqueResult();
				if (nbOfTreatmentInUseByUser > 0)
				{
					string msg = ConfigBase.Translation["DentalDB.Messages.RemoveAction.Client.EditedByOther"];
					SolverenMessageBox.Show(msg);
				}
				else
				{
					var numberOfTreatmentsForThisPractice = (long)session.CreateQuery("SELECT count(t) FROM Treatment t WHERE"
																			+ " t.Practice.Id.PracticeId=:practiceId AND"
																			+ " t.Practice.Id.LaboratoryId=:labId"
																		   )
																		   .SetParameter("practiceId", p.Id.PracticeId)
																		   .SetParameter("labId", p.Id.LaboratoryId)
																		   .UniqueResult();
					bool canDelete = true;
					if (numberOfTreatmentsForThisPractice > 0)
					{
						// Choice index 0 confirms deletion; any other answer keeps the practice.
						var r = MultiMessageBox.Show("DentalDB.Messages.RemoveAction.Client.InUse", new string[] { "DentalDB.Messages.RemoveAction.Client.InUse.DeleteClient", "DentalDB.Messages.RemoveAction.Client.InUse.KeepClient" });
						canDelete = r == 0;
					}

					if (canDelete)
					{
						session.Delete("from Treatment t WHERE t.Practice.Id.PracticeId= ? " 
														+ " AND t.Practice.Id.LaboratoryId= ?",
													new object[] { p.Id.PracticeId, p.Id.LaboratoryId },
													new NHibernate.Type.IType[] { NHibernate.NHibernateUtil.Int64, NHibernate.NHibernateUtil.Int64 });

						//Delete all CustomWorkDefinition for Practice
						session.Delete("from CustomWorkDefinition cwd WHERE cwd.Practice.Id.PracticeId= ?"
										+ " AND cwd.Practice.Id.LaboratoryId= ?",
										new object[] { p.Id.PracticeId, p.Id.LaboratoryId },
										new NHibernate.Type.IType[] { NHibernate.NHibernateUtil.Int64, NHibernate.NHibernateUtil.Int64 });


						res = true;
					}
				}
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
		/// A non-empty exception string from the model leaves the list and selection unchanged; on
		/// success the new practice is selected and broadcast.
		/// </summary>
		public void AddPractice(Practice p, out string exception)
		{
			exception = string.Empty;
			_model.AddPractice(CurrentLab, p, out exception);
			if (exception != string.Empty)
				return;
			CurrentPractice = p;
			_practiceList.Add(p);
			PropagatePractice();
		}

		public void PropagatePractice()
		{
			if (CurrentPractice != null)
				Mediator.NotifyColleagues("selectPractice", CurrentPractice);
		}


		public override void MessageNotification(string message, object args)
		{
		}

		internal void SaveCurrent()
		{
			// PracticeName must not be null here. Exceptions from the update are not caught, so
			// they reach the caller.
			CurrentPractice.PracticeName = CurrentPractice.PracticeName.Trim();
			DAOFactory.PracticeDAO.Update(CurrentPractice);
		}

		public ObservableCollection<Country> Countries
		{
			get 
			{
				return _model.CountryList;
			}
		}

		/// <summary>
		/// Returns the hash code as text, so two controllers print differently even for the same
		/// laboratory.
		/// </summary>
		public override string ToString()
		{
			return this.GetHashCode().ToString();
		}


		public ObservableCollection<Language> Languages
		{
			get
			{
				return _model.LanguageList;
			}
		}
	}
}
