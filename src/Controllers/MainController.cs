/*
 * Opens the detail dialogs for practices, technicians and patients, and passes selections on to
 * the main treatment view. The constructor binds the three edit commands for every WPF Control and
 * registers with the Mediator for three selection messages. Each command receives a two-element
 * object array: the owner (a laboratory or a practice) and the item to edit. A can-execute handler
 * allows editing only when that owner belongs to the laboratory whose id is 0. An execute handler
 * builds the matching controller and shows its view as a dialog over the treatment view. Mediator
 * messages are routed to the Proceed methods, which set the new selection on every registered
 * ITreatmentView.
 */
using DentalDB.DataAccess.Model;
using DentalDB.DentalObjects;
using DentalConfig;
using DentalDB.DentalObjects.Controllers;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DentalDB.Utils;
using DentalDB.Views;
using System;
using DentalDB.Views.Interfaces;
using System.Collections.Generic;

namespace DentalDB.Controllers
{
	public class MainController : DentalObjects.Controllers.AbstractController
	{
		#region Private Fields
		/// <summary>
		/// Passed to each detail controller this class creates, so all dialogs work on the same
		/// model.
		/// </summary>
		LabModel _model;
		ITreatmentView _view;
		#endregion

		#region Construsctor
		public MainController(LabModel model, ITreatmentView view)
		{
			_model = model;
			_view = view;
			// The selections received through the mediator go to this view.
			_registeredViews.Add(view);
			// Class-level bindings apply to every Control instance, so any control in the
			// application can raise these commands and reach this controller's handlers.
			CommandManager.RegisterClassCommandBinding(
				 typeof(System.Windows.Controls.Control),
				new CommandBinding(Commands.EditPractice,
											   new ExecutedRoutedEventHandler(ExecuteShowDetailPractice),
											   new CanExecuteRoutedEventHandler(CanExecuteShowDetailPractice)));

			CommandManager.RegisterClassCommandBinding(
				typeof(System.Windows.Controls.Control),
				new CommandBinding(Commands.EditTechnician,
											   new ExecutedRoutedEventHandler(ExecuteShowDetailTechnician),
											   new CanExecuteRoutedEventHandler(CanExecuteShowDetailTechnician)));

			CommandManager.RegisterClassCommandBinding(
				typeof(System.Windows.Controls.Control),
				new CommandBinding(Commands.EditPatient,
											   new ExecutedRoutedEventHandler(ExecuteShowDetailPatient),
											   new CanExecuteRoutedEventHandler(CanExecuteShowDetailPatient)));

			// Only these three message names are routed to this controller; MessageNotification
			// handles exactly this set.
			Mediator.Register(this, new List<string> { "selectPatient", "selectPractice", "selectTechnician" });
		}
		#endregion

		#region "commands" handlers, Managers and Delegate
		private void ExecuteShowDetailPractice(object sender, ExecutedRoutedEventArgs e)
		{
			// The parameter must be laid out as { Laboratory, Practice }; the casts below throw if
			// the elements have other types.
			var obs = e.Parameter as object[];
			if (obs.Length < 2)
				return;

			var controller = new PracticeController((Laboratory)obs[0], _model)
			{
				CurrentPractice = (Practice)obs[1],
			};
			SetDialog(new PracticeView(controller));
		}

		/// <summary>
		/// Hands the control and title to the shared UI helper and returns the window it gives
		/// back.
		/// </summary>
		Window CreateOrActivateFullScreenWindow(UserControl u, string title)
		{
			return DentalDB.DentalObjects.Utils.UI.CreateOrActivateFullScreenWindow(u, title);
		}

		private void CanExecuteShowDetailPractice(object sender, CanExecuteRoutedEventArgs e)
		{
			// Rejects any parameter that is not an object array of exactly two elements, so a
			// malformed parameter disables the command instead of throwing.
			var par = e.Parameter as object[];
			if (par == null || par.Length != 2)
			{
				e.CanExecute = false;
				return;
			}
			Laboratory lab = par[0] as Laboratory;

			// can be edited only for default lab
			e.CanExecute = (lab != null && IsDefaultLab(lab));
		}

		/// <summary>
		/// Takes object so callers can pass a value of any type; anything that is not a Laboratory
		/// counts as not default.
		/// </summary>
		private static bool IsDefaultLab(object e)
		{
			return e is Laboratory && (e as Laboratory).LaboratoryId == 0;
		}

		private void ExecuteShowDetailTechnician(object sender, ExecutedRoutedEventArgs e)
		{
			var obs = e.Parameter as object[];
			if (obs.Length < 2)
				return;

			// The parameter must be laid out as { Laboratory, Technician }.
			var controller = new TechnicianController((Laboratory)obs[0], _model) { CurrentTechnician = (Technician)obs[1] };
			SetDialog(new TechnicianView(controller));
		}

		private void CanExecuteShowDetailTechnician(object sender, CanExecuteRoutedEventArgs e)
		{
			// Technicians follow the same rule as practices: the first element must be the
			// laboratory with id 0.
			CanExecuteShowDetailPractice(sender, e);
		}

		private void ExecuteShowDetailPatient(object sender, ExecutedRoutedEventArgs e)
		{
			var obs = e.Parameter as object[];
			if (obs.Length < 2)
				return;

			// Here the owner is a Practice, not a Laboratory: the layout is { Practice, Patient }.
			var controller = new PatientController((Practice)obs[0], _model) { CurrentPatient = (Patient)obs[1] };
			SetDialog(new PatientWindow(controller));
		}
		void SetDialog(IDentalToolWindowConfirmOrRequestClosing dialog)
		{
				// The dialog is shown over the treatment view, so a dialog the view later closes
				// is tied to that view.
				DialogHelper.ShowDialog(dialog, _view, false, true, false);
		}

		/// <summary>
		/// Asks the treatment view to take down the dialog element passed as sender.
		/// </summary>
		void ctl_RequestClosing(UIElement sender)
		{
			_view.UnSetDialog(sender);
		}

		private void CanExecuteShowDetailPatient(object sender, CanExecuteRoutedEventArgs e)
		{
			var par = e.Parameter as object[];
			if (par == null || par.Length != 2)
			{
				e.CanExecute = false;
				return;
			}

			Practice practice = par[0] as Practice;
			// A patient is editable only when its practice belongs to the default laboratory (id
			// 0).
			e.CanExecute = (practice != null) && IsDefaultLab(practice.Laboratory);
		}
		#endregion

		#region Implements
		public override void MessageNotification(string message, object args)
		{
			switch (message)
			{
				// The "as" casts turn an argument of the wrong type into null, and that null is
				// then set on the views as a cleared selection.
				case "selectPatient": ProceedPatientChange(args as Patient); break;
				case "selectPractice": ProceedPracticeChange(args as Practice); break;
				case "selectTechnician": ProceedTechnicianChange(args as Technician); break;
			}
		}


		private void ProceedPatientChange(Patient p)
		{
			// Only registered views that implement ITreatmentView receive the change; the
			// constructor registers the main view.
			foreach (var tv in _registeredViews)
			{
				if (tv is ITreatmentView)
					(tv as ITreatmentView).Patient = p;
			}
		}

		private void ProceedPracticeChange(Practice p)
		{
			foreach (var tv in _registeredViews)
			{
				if (tv is ITreatmentView)
					(tv as ITreatmentView).Practice = p;
			}
		}

		private void ProceedTechnicianChange(Technician t)
		{
			foreach (var tv in _registeredViews)
			{
				if (tv is ITreatmentView)
					(tv as ITreatmentView).Technician = t;
			}
		}
		#endregion

	}
}
