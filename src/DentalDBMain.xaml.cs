using System;
using System.ComponentModel;
using System.Windows;
using DentalConfig;
using DentalConfig.Utils;
using DentalDB.Base.WorkParameters.Model.Treatment;
using DentalDB.Controllers;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment.TreatmentParameters;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Utils;
using DentalDB.Utils;
using DentalDB.Views;
using DentalDB.Views.Interfaces;
using MultiDiePlugin.Common;

namespace DentalDB
{
    /// <summary>
    /// The main window: the treatment editor's view. It creates the lab model, the main controller
    /// (practice, patient and technician screens) and the treatment controller, and passes the
    /// start's activation calls on to the treatment controller.
    /// </summary>
    public partial class DentalDBMain : Window, ITreatmentView
    {
        private readonly LabModel _model;
        private readonly MainController _mainController;
        private readonly TreatmentController _controller;
        private Practice _practice;
        private Patient _patient;
        private Technician _technician;

        public DentalDBMain()
        {
            InitializeComponent();
            Background = DentalDBInterface.BackgroundImage();
            _model = new LabModel();
            _mainController = new MainController(_model, this);
            _controller = new TreatmentController(_model, this);
            DataContext = _controller;
            VisualTreeConfigurator.Walk(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event Action<ValuedTextualTreatmentParameter, TextualTreatmentParameterValue> TreatmentTextualParameterValueChanged;

        public event Action<string, IDieUnit> DieDescriptionChanged;

        #region ITreatmentView

        public Patient Patient
        {
            set
            {
                _patient = value;
                tbPatient.Text = value == null ? string.Empty : value.ToString();
                OnPropertyChanged("Patient");
            }
        }

        public Practice Practice
        {
            set
            {
                _practice = value;
                tbPractice.Text = value == null ? string.Empty : value.ToString();
                OnPropertyChanged("Practice");
            }
        }

        public Technician Technician
        {
            set
            {
                _technician = value;
                tbTechnician.Text = value == null ? string.Empty : value.ToString();
                OnPropertyChanged("Technician");
            }
        }

        public ProductionModes ProductionMode
        {
            set { tbProductionMode.Text = ConfigBase.Translation[value.ToString()]; }
        }

        public void SetDialog(UIElement dialog, bool hideMainView)
        {
            dialogHost.Children.Add(dialog);
            if (hideMainView)
            {
                mainView.Visibility = Visibility.Collapsed;
            }
        }

        public void UnSetDialog(UIElement dialog)
        {
            dialogHost.Children.Remove(dialog);
            if (dialogHost.Children.Count == 0)
            {
                mainView.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region Called by the start (Programm)

        public void ActivateIteroImporter()
        {
            _controller.ActivateIteroImporter();
        }

        public void ActivateTriosImporter()
        {
            _controller.ActivateTriosImporter();
        }

        public void Activate3MImporter()
        {
            _controller.Activate3MImporter();
        }

        public void ActivateE4DImporter()
        {
            _controller.ActivateE4DImporter();
        }

        public void ActivateDentalProjectAutoImport()
        {
            _controller.ActivateDentalProjectAutoImport();
        }

        public void ActivateDentalShareImporter()
        {
            _controller.ActivateDentalShareImporter();
        }

        public void ActivateDentalShareWorkParamsWatcher()
        {
            _controller.ActivateDentalShareWorkParamsWatcher();
        }

        /// <summary>
        /// Imports the dental project named by /ForceDentalProjectImport=file, or imports and opens
        /// the one named by /ForceDentalProjectImportAndLoad=file.
        /// </summary>
        public void DoForceDentalProjectImportOrLoad()
        {
            bool load;
            string fileName = CommandLineOptions.GetDentalProjectToImport(out load);
            if (fileName != null)
            {
                ForceDentalProjectImport(fileName, load);
            }
        }

        public void ForceDentalProjectImport(string dentalProjectFileName, bool loadWhenImported)
        {
            _controller.ImportTreatmentFromPath(ImportTreatmentSettings.CreateForceImport(dentalProjectFileName, _model, loadWhenImported));
        }

        /// <summary>
        /// Opens the stored treatment with that record id in the editor.
        /// </summary>
        public void LoadTreatmentFromId(string id)
        {
            long recordId;
            if (!long.TryParse(id, out recordId))
            {
                SolverenMessageBox.Show(string.Format("'{0}' is not a treatment id.", id));
                return;
            }
            try
            {
                _controller.SetTreatment(DAOFactory.TreatmentDAO.GetItem(recordId));
            }
            catch (Exception ex)
            {
                SolverenMessageBox.Show(ex.GetExceptionMessageIncludingInnerExceptions());
            }
        }

        #endregion

        #region Screens and windows

        private void bLaboratory_Click(object sender, RoutedEventArgs e)
        {
            var details = new LaboratoryDetails { Controller = new LaboratoryController(_model) };
            UI.CreateOrActivateFullScreenWindow(details, ConfigBase.Translation["Laboratory"]);
        }

        private void bPractice_Click(object sender, RoutedEventArgs e)
        {
            Commands.EditPractice.Execute(new object[] { _model.DefaultLaboratory, _practice }, this);
        }

        private void bPatient_Click(object sender, RoutedEventArgs e)
        {
            Commands.EditPatient.Execute(new object[] { _practice, _patient }, this);
        }

        private void bTechnician_Click(object sender, RoutedEventArgs e)
        {
            Commands.EditTechnician.Execute(new object[] { _model.DefaultLaboratory, _technician }, this);
        }

        private void bSettings_Click(object sender, RoutedEventArgs e)
        {
            DialogHelper.ShowDialog(new SettingsWindow(), this);
        }

        private void bAbout_Click(object sender, RoutedEventArgs e)
        {
            DialogHelper.ShowDialog(new AboutWindow(), this);
        }

        #endregion

        /// <summary>
        /// Closing the window goes through the close command, which asks about unsaved changes and
        /// ends the program (the program ends only on an explicit shutdown).
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Commands.CloseApplication.Execute(null, this);
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
