/*
 * Implements the treatment view on the main window: user input from the tooth chart, parameter
 * combo boxes, connector check boxes, custom info fields and die labels goes to the treatment
 * controller, either by direct calls or through the view's events. The controller pushes the
 * treatment's state back through the ITreatmentView setters and methods. Tooth works live in an
 * observable collection bound to the list box, and a die plate sized from the settings is shown
 * and labelled from the works' die parameter when multi-die is on. Practice, patient and
 * technician are kept in fields and text boxes and announced through PropertyChanged. Closing is
 * routed through the close command, guarded by a flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DBDentalShareConnector.Model;
using DentalConfig;
using DentalConfig.Utils;
using DentalDB.Base.WorkParameters.Model.Treatment;
using DentalDB.Controllers;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.TreatmentParameters;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Utils;
using DentalDB.Import.Common;
using DentalDB.Utils;
using DentalDB.Views;
using DentalDB.Views.Interfaces;
using MultiDiePlugin.Common;
using WPFToothSelectionControlv2;

namespace DentalDB
{
    /// <summary>
    /// The main window: the treatment editor's view. It creates the lab model, the main controller
    /// (practice, patient and technician screens) and the treatment controller, and passes the
    /// start's activation calls on to the treatment controller.
    /// </summary>
    public partial class DentalDBMain : Window, ITreatmentView
    {
        /// <summary>
        /// Shared by both controllers and by the screens opened from this window.
        /// </summary>
        private readonly LabModel _model;
        private readonly MainController _mainController;
        private readonly TreatmentController _controller;
        private Practice _practice;
        private Patient _patient;
        private Technician _technician;
        private ProductionModes _productionMode;
        /// <summary>
        /// Set while the close command runs, so the Closing that the command's shutdown causes is
        /// let through instead of cancelled again.
        /// </summary>
        private bool _closeRequested;
        /// <summary>
        /// Keeps the time of day of the job, because the date picker only carries the day.
        /// </summary>
        private DateTime _date = DateTime.Now;
        /// <summary>
        /// Together with _isDentalShareImported, decides which origin label ShowImportOrigin shows.
        /// </summary>
        private bool _isLocallyImported;
        private bool _isDentalShareImported;
        /// <summary>
        /// Bound to lbToothWorks; it holds at most one work per tooth id, because SetToothWorkList
        /// removes a tooth's works before adding the new one.
        /// </summary>
        private readonly ObservableCollection<ToothWork> _toothWorks = new ObservableCollection<ToothWork>();
        /// <summary>
        /// Built with the configured die count even when multi-die is off; MultiDieUnit then hides
        /// it from the controller.
        /// </summary>
        private readonly DiePlate _diePlate = new DiePlate(Config.ApplicationSettings.MultiDieCount);

        public DentalDBMain()
        {
            InitializeComponent();
            lbToothWorks.ItemsSource = _toothWorks;
            // One notification controller per import channel, looked up by these names and listed
            // in the order given.
            icImportNotifications.ItemsSource = new[] { "ScanImport01", "ScanImport02", "ScanImport03", "ScanImport04", "ScanImportDP", "DentalShareImport" }
                .Select(ImportManager.GetNotificationController).ToList();
            Background = DentalDBInterface.BackgroundImage();
            _model = new LabModel();
            // Both controllers get the same model and this window as their view.
            _mainController = new MainController(_model, this);
            _controller = new TreatmentController(_model, this);
            // XAML bindings resolve against the treatment controller, not against this window.
            DataContext = _controller;
            toothChart.ToothClicked += ToothChart_ToothClicked;
            // Dragging one tooth onto another copies the first tooth's work to the second.
            toothChart.ToothDropped += (from, to) => _controller.CopyToothWork(from.ToothNumber.ToString(), to.ToothNumber.ToString(), true);
            toothChart.ToolTipProvider = ToothChart_ToolTip;
            // Notes is read live from the text box, so every keystroke announces a change of
            // Notes.
            tbNotes.TextChanged += (sender, e) => OnPropertyChanged("Notes");
            if (Config.ApplicationSettings.MultiDieEnabled)
            {
                icDies.ItemsSource = _diePlate.Dies;
                icDies.Visibility = Visibility.Visible;
            }
            VisualTreeConfigurator.Walk(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Events through which the view reports edits; each raise below checks for a handler
        /// first, so nothing happens while none is attached.
        /// </summary>
        public event Action<ValuedTextualTreatmentParameter, TextualTreatmentParameterValue> TreatmentTextualParameterValueChanged;

        public event Action<string, IDieUnit> DieDescriptionChanged;

        public event Action<ValuedJobCustomInfoField, string> CustomInfoFieldValueChanged;

        public event Action<ConnectorClickedArgs> ConnectorClicked;

        #region ITreatmentView

        public Patient Patient
        {
            get { return _patient; }
            set
            {
                _patient = value;
                // Shows the object's ToString, or an empty box when it is cleared.
                tbPatient.Text = value == null ? string.Empty : value.ToString();
                OnPropertyChanged("Patient");
            }
        }

        public Practice Practice
        {
            get { return _practice; }
            set
            {
                _practice = value;
                tbPractice.Text = value == null ? string.Empty : value.ToString();
                OnPropertyChanged("Practice");
            }
        }

        public Technician Technician
        {
            get { return _technician; }
            set
            {
                _technician = value;
                tbTechnician.Text = value == null ? string.Empty : value.ToString();
                OnPropertyChanged("Technician");
            }
        }

        public ProductionModes ProductionMode
        {
            get { return _productionMode; }
            set
            {
                _productionMode = value;
                // The enum member's name is the translation key for the label.
                tbProductionMode.Text = ConfigBase.Translation[value.ToString()];
            }
        }

        public string Notes
        {
            get { return tbNotes.Text; }
            set { tbNotes.Text = value; }
        }

        public bool IsTreatmentLocallyImported
        {
            set
            {
                _isLocallyImported = value;
                // Both import flags share one label, so each setter re-evaluates it from both
                // values.
                ShowImportOrigin();
            }
        }

        public bool IsTreatmentDentalShareImported
        {
            set
            {
                _isDentalShareImported = value;
                ShowImportOrigin();
            }
        }

        /// <summary>
        /// The job's date: the day picked, at the time of day the job was given.
        /// </summary>
        public DateTime Date
        {
            // Keeps the picked day and adds the stored time of day: with _date at 14:30, picking
            // another day gives that day at 14:30; with nothing picked, _date is returned
            // unchanged.
            get { return dpDate.SelectedDate.HasValue ? dpDate.SelectedDate.Value.Date + _date.TimeOfDay : _date; }
            set
            {
                _date = value;
                dpDate.SelectedDate = value;
            }
        }

        public long TrayNo
        {
            set { tbTrayNo.Text = value.ToString(); }
        }

        public string ProjectUniqueId
        {
            set { tbProjectUniqueId.Text = value; }
        }

        /// <summary>
        /// The tooth works as shown, as a picture (for the order sheet and the project preview).
        /// </summary>
        public BitmapSource ToothSelectionControlAsImage
        {
            get
            {
                // Rounds the rendered size up to whole pixels; a list that is not laid out yet has
                // size 0 and yields null.
                int width = (int)Math.Ceiling(lbToothWorks.ActualWidth);
                int height = (int)Math.Ceiling(lbToothWorks.ActualHeight);
                if (width == 0 || height == 0)
                {
                    return null;
                }
                // At 96 dpi one pixel matches one device-independent unit, so the picture has the
                // list's on-screen size.
                var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(lbToothWorks);
                return bitmap;
            }
        }

        /// <summary>
        /// The die plate of the multi-die production; none while multi-die is switched off.
        /// </summary>
        public IMultiDie MultiDieUnit
        {
            get { return Config.ApplicationSettings.MultiDieEnabled ? _diePlate : null; }
        }

        public void SetDentalshareConversations(IList<Conversation> conversations)
        {
            icConversations.ItemsSource = conversations;
        }

        public bool IsSetMesialConnector(string toothId)
        {
            // A tooth without a work has no connector.
            var work = _toothWorks.FirstOrDefault(w => w.ToothId == toothId);
            return work != null && work.MesialConnector;
        }

        public string GetDieDescriptionForDieId(string dieId)
        {
            var unit = MultiDieUnit;
            int id;
            // Gives null when multi-die is off or the die id is not a number.
            if (unit == null || !int.TryParse(dieId, out id))
            {
                return null;
            }
            // Searches the plate's slots in order, skips empty ones and returns the label of the
            // first die with that id.
            for (int i = 0; i < unit.DieCount; i++)
            {
                if (unit[i] != null && unit[i].DieId == id)
                {
                    return unit[i].Label;
                }
            }
            return null;
        }

        /// <summary>
        /// Saves <see cref="ToothSelectionControlAsImage"/> as pathWithoutExtension.png.
        /// </summary>
        public void SaveToothArcToFile(string pathWithoutExtension)
        {
            // Nothing is written when the list has no rendered size.
            var image = ToothSelectionControlAsImage;
            if (image == null)
            {
                return;
            }
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            // File.Create replaces an existing file of that name.
            using (var stream = System.IO.File.Create(pathWithoutExtension + ".png"))
            {
                encoder.Save(stream);
            }
        }

        public Window GetWindow()
        {
            return this;
        }

        /// <summary>
        /// Whether every die id (100 + the die's number) has its place on the die plate.
        /// </summary>
        public bool IsToothIdsFitsMultidie(List<int> dieIds)
        {
            var unit = MultiDieUnit;
            // With 8 dies, ids 101 to 108 fit while 100 and 109 do not; an empty list fits
            // whenever multi-die is on, because All is true for no items.
            return unit != null && dieIds.All(id => id > 100 && id - 100 <= unit.DieCount);
        }

        private void Die_Click(object sender, RoutedEventArgs e)
        {
            // Each die button carries its DieUnit in Tag.
            var die = (DieUnit)((FrameworkElement)sender).Tag;
            _controller.DieClicked(new DieEventArgs(die.DieId, die.Label));
        }

        private void DieLabel_LostFocus(object sender, RoutedEventArgs e)
        {
            var box = (TextBox)sender;
            var die = (DieUnit)box.Tag;
            // Only a changed label is stored and announced, so leaving the box unedited raises
            // nothing.
            if (box.Text != die.Label)
            {
                die.Label = box.Text;
                DieDescriptionChanged?.Invoke(box.Text, die);
            }
        }

        private void ShowImportOrigin()
        {
            // A DentalShare import takes precedence over a local import; with neither flag set the
            // label is cleared.
            tbImported.Text = _isDentalShareImported ? ConfigBase.Translation["DentalShare"]
                : _isLocallyImported ? ConfigBase.Translation["Imported"] : string.Empty;
        }

        public WorkParamsInfo WorkParamsInfo
        {
            set { tbWorkParams.Text = value == null ? string.Empty : value.ToString(); }
        }

        public bool BothJawsHasReconstructions { private get; set; }

        public void MarkTooth(string toothId)
        {
            // Selects null when the tooth has no work, which clears the selection.
            lbToothWorks.SelectedItem = _toothWorks.FirstOrDefault(w => w.ToothId == toothId);
        }

        public void UnmarkTooth(string toothId)
        {
            // Only clears the selection when it is this tooth's work, so another tooth's selection
            // stays.
            var selected = lbToothWorks.SelectedItem as ToothWork;
            if (selected != null && selected.ToothId == toothId)
            {
                lbToothWorks.SelectedItem = null;
            }
        }

        public void ClearToothWork(string toothId)
        {
            // ToList copies the matches first, because the collection cannot change while it is
            // being enumerated.
            foreach (var work in _toothWorks.Where(w => w.ToothId == toothId).ToList())
            {
                _toothWorks.Remove(work);
            }
        }

        public void ClearToothWork()
        {
            _toothWorks.Clear();
        }

        public void SetToothWorkList(IEnumerable<ToothWork> toothWorks)
        {
            foreach (var work in toothWorks)
            {
                // Replaces any work already on the same tooth, which keeps one work per tooth.
                ClearToothWork(work.ToothId);
                _toothWorks.Add(work);
                var dieDescription = work.GetTextualParameter(Config.ApplicationSettings.DieTextualParameterName);
                int dieId;
                // A work is a die when its id lies above 100 and within the plate; e.g. id 103
                // goes to slot 2 (103 - 101) and takes the die parameter's value as its label.
                if (dieDescription != null && int.TryParse(work.ToothId, out dieId) && dieId > 100 && dieId - 100 <= _diePlate.DieCount)
                {
                    _diePlate.Dies[dieId - 101].Label = dieDescription.ValueString;
                    // Redraws the die items so the new label is displayed.
                    icDies.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// The neighbour away from the middle of the jaw (18 for 17, 28 for 27), or null after the
        /// last tooth.
        /// </summary>
        public string GetDistalToothIdForTooth(string toothId)
        {
            // An unknown tooth id gives a negative index and so null.
            int index = TeethNumberingHelper.IndexOfTooth(toothId);
            if (index < 0)
            {
                return null;
            }
            // Indexes 0 to 7 form one half of the jaw and 8 to 15 the other; distal steps away
            // from the border between 7 and 8, and a step past 0 or 15 yields null.
            int distal = index < 8 ? index - 1 : index + 1;
            return distal < 0 || distal > 15 ? null : TeethNumberingHelper.ToothIdAt(TeethNumberingHelper.IsUpperTooth(toothId), distal);
        }

        /// <summary>
        /// The neighbour towards the middle of the jaw; for a central incisor the one across the
        /// middle (21 for 11).
        /// </summary>
        public string GetMesialToothIdForTooth(string toothId)
        {
            int index = TeethNumberingHelper.IndexOfTooth(toothId);
            if (index < 0)
            {
                return null;
            }
            // Mesial steps towards that border, so 7 goes to 8 and 8 to 7, crossing the middle;
            // the result always stays within 0 to 15.
            return TeethNumberingHelper.ToothIdAt(TeethNumberingHelper.IsUpperTooth(toothId), index < 8 ? index + 1 : index - 1);
        }

        public void SetWorkFlowAdvice(string helpKey, string text)
        {
            tbWorkFlowAdvice.Text = text;
            // The help key is kept as the advice text's tooltip.
            tbWorkFlowAdvice.ToolTip = helpKey;
        }

        /// <summary>
        /// Wraps each parameter in an item for the template with its description, the offered
        /// values and the current value; a null list clears the items, and a null value list counts
        /// as empty.
        /// </summary>
        public void SetTextualTreatmentParameters(IList<ValuedTextualTreatmentParameter> parameters, bool workInBothJaws)
        {
            // Values marked for both jaws only are offered when the job has works in both jaws.
            icTreatmentParameters.ItemsSource = parameters == null ? null : parameters.Select(p => new
            {
                Parameter = p,
                Description = p.Description,
                Values = (p.ParameterList ?? Enumerable.Empty<TextualTreatmentParameterValue>())
                    .Where(v => workInBothJaws || !v.DisabledOnSingleJaw).ToList(),
                Value = p.Value
            }).ToList();
        }

        public void SetCustomInfoFields(IList<ValuedJobCustomInfoField> fields, IJobCustomInfoFieldHistoryProvider historyProvider)
        {
            // History is empty for a field not yet resolved or when there is no history provider;
            // the name falls back to the short name.
            icCustomInfoFields.ItemsSource = fields == null ? null : fields.Select(f => new
            {
                Field = f,
                Name = f.Field == null ? f.FieldId : f.Field.Description,
                Value = f.Value,
                History = f.Field == null || historyProvider == null ? new List<string>() : historyProvider.GetHistory(f.Field).ToList()
            }).ToList();
        }

        public void SetProjectFileSystemInfo(string projectPath, string projectId)
        {
            tbProject.Text = projectId;
            tbProject.ToolTip = projectPath;
        }

        public void SetDialog(UIElement dialog, bool hideMainView)
        {
            // Dialogs stack in dialogHost; the main view stays hidden until the last one is
            // removed, whichever of them hid it.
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
            // The out flag tells whether the imported project is to be opened as well; null means
            // no such option was given.
            string fileName = CommandLineOptions.GetDentalProjectToImport(out load);
            if (fileName != null)
            {
                ForceDentalProjectImport(fileName, load);
            }
        }

        public void ForceDentalProjectImport(string dentalProjectFileName, bool loadWhenImported)
        {
            // The settings object carries the file, the model and the load flag to the treatment
            // controller.
            _controller.ImportTreatmentFromPath(ImportTreatmentSettings.CreateForceImport(dentalProjectFileName, _model, loadWhenImported));
        }

        /// <summary>
        /// Opens the stored treatment with that record id in the editor.
        /// </summary>
        public void LoadTreatmentFromId(string id)
        {
            long recordId;
            // A non-numeric id is reported and nothing is loaded.
            if (!long.TryParse(id, out recordId))
            {
                SolverenMessageBox.Show(string.Format("'{0}' is not a treatment id.", id));
                return;
            }
            try
            {
                // Any failure while reading or opening the treatment is shown with its inner
                // exception messages instead of being passed on.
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
            var window = UI.CreateOrActivateFullScreenWindow(details, ConfigBase.Translation["Laboratory"]);
            // Only a returned window is shown modally.
            if (window != null)
            {
                window.ShowDialog();
            }
        }

        private void bPractice_Click(object sender, RoutedEventArgs e)
        {
            // The command gets the laboratory and the current practice as a two-item parameter
            // array; the patient and technician buttons follow the same pattern.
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

        private void TreatmentParameter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            var parameter = comboBox.Tag as ValuedTextualTreatmentParameter;
            var value = comboBox.SelectedItem as TextualTreatmentParameterValue;
            var handler = TreatmentTextualParameterValueChanged;
            // Fires only for a real change: selecting the value the parameter already holds, or an
            // item that is not a value, raises nothing.
            if (parameter != null && value != null && value != parameter.Value && handler != null)
            {
                handler(parameter, value);
            }
        }

        /// <summary>
        /// A tooth work's check box sets its connector to the mesial neighbour (a bridge).
        /// </summary>
        private void MesialConnector_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            var handler = ConnectorClicked;
            if (handler != null)
            {
                // Only a ticked box counts as set, since IsChecked can also be null; the args
                // carry the tooth id from Tag, the new value and its negation.
                bool newValue = checkBox.IsChecked == true;
                handler(new ConnectorClickedArgs((string)checkBox.Tag, newValue, !newValue));
            }
        }

        private void CustomInfoField_LostFocus(object sender, RoutedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            var field = comboBox.Tag as ValuedJobCustomInfoField;
            var handler = CustomInfoFieldValueChanged;
            // A null value compares as empty, so leaving an empty box on an unset field raises
            // nothing.
            if (field != null && comboBox.Text != (field.Value ?? string.Empty) && handler != null)
            {
                handler(field, comboBox.Text);
            }
        }

        /// <summary>
        /// Closing the window goes through the close command, which asks about unsaved changes and
        /// ends the program (the program ends only on an explicit shutdown). The shutdown closes
        /// this window again; it runs (at normal priority) before the flag is reset (at background
        /// priority), so the command is not asked twice.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_closeRequested)
            {
                return;
            }
            // The first Closing is always cancelled; the close command decides whether the program
            // ends.
            e.Cancel = true;
            _closeRequested = true;
            try
            {
                Commands.CloseApplication.Execute(null, this);
            }
            finally
            {
                // Placed in finally, so the flag is reset even when the command throws.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => _closeRequested = false));
            }
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            // Goes through Window_Closing like a close from the title bar.
            Close();
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Tooth chart

        /// <summary>
        /// A click opens the tooth's restoration dialog; with Ctrl the last action (work or clear)
        /// is repeated on the tooth, with Shift on every tooth from the last modified one on.
        /// </summary>
        private void ToothChart_ToothClicked(object sender, ToothEventArgs e)
        {
            string toothId = e.ToothNumber.ToString();
            // Modifiers must match exactly, so Ctrl+Shift or other combinations open the dialog
            // like a plain click.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                _controller.ProceedToothWorkModifications(toothId, TreatmentController.CopyRange.SINGLE);
            }
            else if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                _controller.ProceedToothWorkModifications(toothId, TreatmentController.CopyRange.RANGE);
            }
            else
            {
                _controller.ToothClicked(e);
            }
        }

        private object ToothChart_ToolTip(int tooth)
        {
            // Only teeth that have a work get a tooltip.
            ToothWork work = _toothWorks.FirstOrDefault(w => w.ToothId == tooth.ToString());
            return work == null ? null : _controller.CreateToolTip(work);
        }

        #endregion
    }
}
