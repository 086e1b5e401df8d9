/*
 * Code-behind for a laboratory detail form that works through a LaboratoryController, in either
 * edit or new-entry mode. In edit mode, Save pushes the bound control values to their source and
 * calls SaveCurrent. In new-entry mode, Save builds a Laboratory from the control texts and passes
 * it to AddLaboratory. New-entry mode holds while the New button is disabled or the controller has
 * no current laboratory. Clicking New, an empty-list notice from the controller, or a suggested id
 * at load enters that mode, and a CurrentLaboratory change from the controller re-enables New and
 * locks the id box. CanClose lets the host ask about unsaved new data before closing.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DentalDB.Controllers;
using DentalDB.DataAccess.Model;
using DentalConfig;
using System.ComponentModel;
using DentalDB.DentalObjects;
using System.Windows.Media.Animation;

namespace DentalDB.Views
{
    public partial class LaboratoryDetails : UserControl, AbstractView, INotifyPropertyChanged
    {
        private static readonly DependencyProperty NewEntryButtonVisibleProperty =
       DependencyProperty.Register("NewEntryButtonVisible", typeof(bool),
       typeof(LaboratoryDetails), new PropertyMetadata(true));

        private LaboratoryController _controller;
        public LaboratoryController Controller
        {
            get { return _controller; }
            set
            {
                // The handlers are detached from the previous controller so that it stops calling
                // into this view.
                if (_controller != null)
                {
                    _controller.PropertyChanged -= _controller_PropertyChanged;
                    _controller.NotifyEmptyListEvent -= _controller_NotifyEmptyListEvent;
                }

                _controller = value;
                _controller.PropertyChanged += _controller_PropertyChanged;
                _controller.NotifyEmptyListEvent += _controller_NotifyEmptyListEvent;
                // The XAML binds through Controller, which hosts set after InitializeComponent has
                // made the bindings; they take the new controller from this notice.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Controller"));
                // New is enabled only when the list has at least one laboratory.
                if (!DesignerProperties.GetIsInDesignMode(this))
                    bNewEntry.IsEnabled = _controller.LaboratoryList != null && _controller.LaboratoryList.Count != 0;

            }
        }

        #region AbstractView implementation


        public event SaveButtonClickedHandler SaveButtonClicked;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnSaveButtonClicked()
        {
            if(SaveButtonClicked != null)
                SaveButtonClicked();
        }

        private bool _allowEditLaboratoryIdOnNew;
        /// <summary>
        /// Takes effect at once only in new-entry mode; otherwise it is applied on the next New
        /// click or at load.
        /// </summary>
        public bool AllowEditLaboratoryIdOnNew
        {
            get { return _allowEditLaboratoryIdOnNew; }
            set 
            { 
                _allowEditLaboratoryIdOnNew = value;
                if (IsNewLaboratoryEntry)
                    tBLaboratoryId.IsEnabled = value;
            }
        }

        /// <summary>
        /// An empty laboratory list puts the form straight into new-entry mode, as if New had been
        /// clicked.
        /// </summary>
        private void _controller_NotifyEmptyListEvent()
        {
            bNewEntry_Click(null, null);
        }

        public bool NewEntryButtonVisible
        {
            get { return (bool)GetValue(NewEntryButtonVisibleProperty); }
            set { SetValue(NewEntryButtonVisibleProperty, value); }
        }

        /// <summary>
        /// bNewEntry_Click sets CurrentLaboratory before it disables New and sets the id box, so
        /// its own writes win over this handler.
        /// </summary>
        void _controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ("CurrentLaboratory"))
            {
                bNewEntry.IsEnabled = true;
                tBLaboratoryId.IsEnabled = false;
            }
        }

        

        #endregion

        /// <summary>
        /// Errors from InitializeComponent are passed on, so a failure never leaves a view with
        /// null named controls.
        /// </summary>
        public LaboratoryDetails()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
                throw;
            }
        }

       

        /// <summary>
        /// The user is asked only about valid new-entry data. Yes saves and allows closing only if
        /// the save worked, and No discards the data. Cancel, the dialog's default, keeps the view
        /// open. Edits to an existing laboratory close without a question.
        /// </summary>
        public bool CanClose()
        {
            if (IsNewLaboratoryEntry && IsValidData())
            {
                string unsavedLaboratoryDataText = "";
                ConfigBase.Translation.TryTranslate("DentalDB.Warning.UnsavedLaboratoryData", ref unsavedLaboratoryDataText);

                var messageResult = DentalConfig.SolverenMessageBox.Show(unsavedLaboratoryDataText, "", MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
                switch (messageResult)
                {
                    case MessageBoxResult.Yes:
                        {
                            string errorText = "";
                            bool isSaved = SaveNewLaboratory(out errorText);
                            if (!isSaved)
                            {
                                DentalConfig.SolverenMessageBox.Show(errorText);
                            }
                            return isSaved;                                
                        }
                       
                    case MessageBoxResult.No:
                        return true;
                    default:
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Invalid data shows the constraint error. In new-entry mode, a failed add shows the
        /// controller's message and the form stays in new-entry mode.
        /// </summary>
        private void bSave_Click(object sender, RoutedEventArgs e)
        {
            if (IsValidData())
            {
                if (IsNewLaboratoryEntry)
                {
                    string errorText = "";
                    
                    bool isSaved = SaveNewLaboratory(out errorText);
                    if (!isSaved)
                    {
                        DentalConfig.SolverenMessageBox.Show(errorText);
                        return;
                    }

                    bNewEntry.IsEnabled = true;
                    tBLaboratoryId.IsEnabled = false;
                    OnSaveButtonClicked();

                }
                else
                {
                   

                    // Each bound control is pushed into its source explicitly, so the edited
                    // values reach the current laboratory before SaveCurrent.
                    tBLaboratoryName.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    cbLanguage.GetBindingExpression(Selector.SelectedValueProperty).UpdateSource();
                    tBStreet.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    tBCity.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    tBZip.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    cbCountry.GetBindingExpression(Selector.SelectedValueProperty).UpdateSource();

                    Controller.SaveCurrent();
                    OnSaveButtonClicked();
                }
            }
            else
            {
                SolverenMessageBox.Show(ConfigBase.Translation["ErrorLaboratoryConstraint"]);
            }
        }

        /// <summary>
        /// Success means the controller left errorMessage exactly empty.
        /// </summary>
        bool SaveNewLaboratory(out string errorMessage)
        {
            bool isValid = false;

            Laboratory newLaboratory = new Laboratory();
            // An empty id box leaves LaboratoryId at the Laboratory default. IsValidData allows
            // only digits that fit an int, so int.Parse does not fail.
            if (tBLaboratoryId.Text.Length > 0)
                newLaboratory.LaboratoryId = int.Parse(tBLaboratoryId.Text);
            newLaboratory.LaboratoryName = tBLaboratoryName.Text;
            newLaboratory.LaboratoryLanguage = cbLanguage.SelectedValue.ToString();
            newLaboratory.LaboratoryAddress.Street = tBStreet.Text;
            newLaboratory.LaboratoryAddress.Zip = tBZip.Text;
            newLaboratory.LaboratoryAddress.City = tBCity.Text;
            // With no country chosen, the address gets "" rather than null.
            newLaboratory.LaboratoryAddress.Country = cbCountry.SelectedValue == null ? "" : cbCountry.SelectedValue.ToString();
            errorMessage = "";
            Controller.AddLaboratory(newLaboratory, out errorMessage);
            isValid = errorMessage == "";
            
            return isValid;
        }

        private bool IsNewLaboratoryEntry
        {
            get
            {
                // In the designer, the form renders as a new entry.
                if (IsInDesignMode)
                    return true;

                return bNewEntry.IsEnabled == false || Controller.CurrentLaboratory == null;
            }
        }
       

        private bool IsInDesignMode
        {
            get
            {
                var prop = DesignerProperties.IsInDesignModeProperty;
                return (bool)DependencyPropertyDescriptor
                    .FromProperty(prop, typeof(FrameworkElement))
                    .Metadata.DefaultValue;
            }
        }
        
       
        /// <summary>
        /// For example, "" and "42" pass, "4a" fails the digit pattern, and "99999999999" fails
        /// int.TryParse.
        /// </summary>
        private bool IsValidData()
        {
            // The pattern uses "*", so an empty id passes and the id may be left out; a typed id
            // must fit an int. Name and language are required.
            int labId;
            return tBLaboratoryName.Text.Length > 0 && cbLanguage.SelectedItem != null
                && Regex.IsMatch(tBLaboratoryId.Text, @"^[0-9]*$")
                && (tBLaboratoryId.Text.Length == 0 || int.TryParse(tBLaboratoryId.Text, out labId));
        }

        private void bNewEntry_Click(object sender, RoutedEventArgs e)
        {
            // Without a controller, the click does nothing.
            if (Controller == null)
                return;

            Controller.CurrentLaboratory = null;
            tBLaboratoryId.Text = "";
            tBLaboratoryName.Text = "";
            tBCity.Text = "";
            tBZip.Text = "";
            tBStreet.Text = "";
            cbCountry.SelectedIndex = -1;
            // Index 0 preselects the first language, so the required-language check passes by
            // default when the list has items.
            cbLanguage.SelectedIndex = 0;

            // A disabled New button is what marks new-entry mode for IsNewLaboratoryEntry.
            bNewEntry.IsEnabled = false;

            tBLaboratoryId.IsEnabled = AllowEditLaboratoryIdOnNew;
        }

        #region AbstractView implementation



        public void ModelPropertyChange(object o, PropertyChangedEventArgs evt)
        {
        }
      

        #endregion

        /// <summary>
        /// SetLabId stores the id as text, which is read only in UserControl_Loaded, so it must be
        /// called before the control loads. A negative id such as -5 fails the digit pattern there
        /// and is ignored.
        /// </summary>
        private string labIdSuggestion = "";
        internal void SetLabId(int labId)
        {
            labIdSuggestion = "" + labId;
        }

        /// <summary>
        /// With a suggested id, a new Laboratory carrying it becomes current, and the id box and
        /// New are locked, with New hidden too. The form then stays in new-entry mode with that id.
        /// Without a suggestion, the id box is opened only in new-entry mode and only when
        /// AllowEditLaboratoryIdOnNew is set.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (labIdSuggestion != "" && Regex.IsMatch(labIdSuggestion,
                @"^[0-9]+$"))
            {
                Laboratory lab = new Laboratory();
                lab.LaboratoryId = int.Parse(labIdSuggestion);
                Controller.CurrentLaboratory = lab;
                tBLaboratoryId.IsEnabled = false;
                bNewEntry.IsEnabled = false;
                bNewEntry.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (IsNewLaboratoryEntry)
                {
                    if (AllowEditLaboratoryIdOnNew)
                        tBLaboratoryId.IsEnabled = true;
                }
            }
        }
    }
}
