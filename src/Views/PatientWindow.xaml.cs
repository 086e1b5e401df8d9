/*
 * Shows a patient list backed by a PatientViewModel built from the given controller. The
 * constructor connects the view model's events: close requests, failed adds shown in an error box,
 * and a prompt when a new entry has the same date of birth. A current-item handler keeps the
 * selected row scrolled into view. Closing is passed on through RequestClosing, which is raised
 * only when it has a subscriber.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Linq;
using DentalConfig;
using DentalGUIHelper;
using DentalDB.ViewModels;
using DentalDB.Controllers;

namespace DentalDB.Views
{
	public partial class PatientWindow : UserControl, IDentalToolWindowConfirmOrRequestClosing
	{
		private PatientViewModel _vmPatient;
		private PatientController _patientController;

		public PatientWindow(PatientController patientController)
		{
            _patientController = patientController;
			this.InitializeComponent();

            // In the designer, no view model or handlers are created, so the DataContext stays
            // unset.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

			this._vmPatient = new PatientViewModel(_patientController);
			this._vmPatient.RequestCloseView += this.Close;
            this._vmPatient.AddPatientFailed += message => SolverenMessageBox.Show(message, ConfigBase.Translation["Error.Title"], MessageBoxButton.OK, MessageBoxImage.Error);
            _vmPatient.ConfirmSameDateOfBirthOnNewEntryCreation += ShowConfirmSameDateOfBirthOnNewEntryCreation;
            this.DataContext = this._vmPatient;
            if (Config.ApplicationSettings.HidePatientBirthday)
            {
                var grid = table.View as GridView;
                if (grid != null)
                {
                    // Removes whichever column is last in the GridView.
                    grid.Columns.RemoveAt(grid.Columns.Count() - 1);
                }
            }
            this.table.Items.CurrentChanged += new EventHandler(Items_CurrentChanged);
			Loaded += (object sender, RoutedEventArgs e) =>
			{ 
				VisualTreeConfigurator.Walk(this);
			};
		}

        private void Items_CurrentChanged(object sender, EventArgs e)
        {
            int currentIndex = this.table.Items.CurrentPosition;
            // CurrentPosition can be -1 or past the end when no item is current, so in those cases
            // nothing is scrolled.
            if (this.table.Items!=null && this.table.Items.Count > currentIndex && currentIndex>= 0)
            {
                this.table.ScrollIntoView(this.table.Items[currentIndex]);
            }
        }

        private bool ShowConfirmSameDateOfBirthOnNewEntryCreation()
        {
            // Returns true only when Show returns 0; the keep-date-of-birth option is listed
            // first.
            return 0 == DentalConfig.MultiMessageBox.Show("DentalDB.Patients.ConfirmSameDateOfBirth", new[]
			{
				"DentalDB.Patients.ConfirmSameDateOfBirth.KeepDateOfBirth",
				"DentalDB.Patients.ConfirmSameDateOfBirth.UpdateDateOfBirth"
            });
        }

        public bool ConfirmClosing()
		{
			return true;
		}

		private void Close()
		{
			// With no subscriber, a close request from the view model has no effect.
			if (this.RequestClosing != null && this.ConfirmClosing())
            {
                this.RequestClosing(this);
			}
		}

        public event RequestClosingEvent RequestClosing;
	}
}
