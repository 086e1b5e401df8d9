/*
 * A dialog lets the user pick a laboratory, or choose to handle the import as local, and can
 * create or edit a laboratory inline. It binds to itself. Setting CurrentLab or HandleAsLocal also
 * raises IsSelectionDone, which is true when either is set. The model constructor fills LabList,
 * hides DentalShare labs in its default view, and preselects the lab whose id matches
 * lab2SelectId, opening CreateLaboratory first if no such lab exists. ShowLaboratoryControl puts a
 * fresh LaboratoryDetails into the main grid. Saving it makes the saved lab the selection, and
 * cancelling removes it only if the control allows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DentalDB.Controllers;
using DentalDB.DataAccess.Model;
using DentalDB.DentalObjects;
using DentalConfig;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace DentalDB.Views.Import
{ 
    public partial class ImportWindow : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<Laboratory> LabList { get; set; }

        /// <summary>
        /// Set in the constructor after the bindings exist, so its value reaches them only through
        /// the notification raised in Window_Loaded.
        /// </summary>
        public bool AllowHandleAsLocal { get;set; }

        private bool _handleAsLocal = false;
        public bool HandleAsLocal
        {
            get
            {
                return _handleAsLocal;
            }
            set
            {
                _handleAsLocal = value;
                OnPropertyChanged("HandleAsLocal");
                OnPropertyChanged("IsSelectionDone");
            }
        }

        private Laboratory _currentLab = null;
        public Laboratory CurrentLab
        {
            get
            {
                return _currentLab;
            }
            set
            {
                _currentLab = value;
                OnPropertyChanged("CurrentLab");
                OnPropertyChanged("IsSelectionDone");
            }
        }

        private bool _isEditMode = false;
        public bool IsEditMode
        {
            set
            {
                _isEditMode = value;
                OnPropertyChanged("IsEditMode");
            }
            get
            {
                return _isEditMode;
            }
        }

        /// <summary>
        /// This property has no setter and is refreshed only by the HandleAsLocal and CurrentLab
        /// setters. For example, with HandleAsLocal false and CurrentLab null it is false, and
        /// picking any lab turns it true.
        /// </summary>
        public bool IsSelectionDone
        {
            get
            {
             return HandleAsLocal||(CurrentLab!=null);
            }
            
        }

        /// <summary>
        /// -1 means no laboratory is to be preselected, and the lookup below is skipped.
        /// </summary>
        private int Lab2SelectId = -1;
        public ImportWindow()
        {
            InitializeComponent();
            DataContext = this;
            VisualTreeConfigurator.Walk(this);
            Title = ConfigBase.Translation["DentalDB.Import.SelectLaboratory.Header"];
        }

        private LabModel Model { get; set; }
        public ImportWindow(LabModel model, int lab2SelectId, bool allowHandleAsLocal) : this()
        {
            Model = model;
            AllowHandleAsLocal = allowHandleAsLocal;
            if (model.LabList != null)
            {
                LabList = model.LabList;

                // The filter is set on the collection's default view, which WPF shares among
                // bindings to the same collection, so other controls bound directly to this list
                // also see it filtered.
                var labView=System.Windows.Data.CollectionViewSource.GetDefaultView(LabList);
                labView.Filter = new Predicate<object>(Filter);
            }
            else
            {
                // With no list in the model, an empty list is used and no filter is attached.
                LabList = new ObservableCollection<Laboratory>();
            }

            Lab2SelectId = lab2SelectId;

            if (LabList != null && Lab2SelectId != -1)
            {
                // If several labs share the id, the first one in list order is chosen.
                Laboratory currentLaboratory = LabList.FirstOrDefault(l => l.LaboratoryId == Lab2SelectId);

                if (currentLaboratory == null)
                {
                    // The given Lab2SelectId does not exist in list? -> Create it locally!
                    LaboratoryController labController = new LaboratoryController(Model);
                    var createLab = new CreateLaboratory(Lab2SelectId, labController);
                    // ShowDialog returns a nullable bool, so both false and null count as not
                    // created. In that case currentLaboratory stays null and no lab is
                    // preselected.
                    var isDone = createLab.ShowDialog() == true;
                    if (isDone)
                    {
                        currentLaboratory = labController.CurrentLaboratory;
                    }

                }

                CurrentLab = currentLaboratory;

            }
        }

        /// <summary>
        /// Hides anything that is not a Laboratory, as well as every lab for which IsDentalShareLab
        /// returns true.
        /// </summary>
        private bool Filter(object o)
        {
            var lab = o as Laboratory;
            if (lab == null)
            {
                return false;
            }

            return !lab.IsDentalShareLab();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Set by the constructor after the bindings were made, without notification.
            OnPropertyChanged("LabList");
            OnPropertyChanged("AllowHandleAsLocal");
        }

        private void bSubmit_Click(object sender, RoutedEventArgs e)
        {
            // True marks the selection as confirmed; the chosen values remain readable in
            // CurrentLab and HandleAsLocal.
            this.DialogResult = true;
            Close();
        }

        private void bNewEntry_Click(object sender, RoutedEventArgs e)
        {
            // A null laboratory opens the details control for a new entry instead of an existing
            // one.
            ShowLaboratoryControl(null);
        }

        private void bEdit_Click(object sender, RoutedEventArgs e)
        {
            ShowLaboratoryControl(CurrentLab);
        }

        private void ShowLaboratoryControl(Laboratory lab)
        {
            // A new controller is created for each opening, so state from an earlier edit does not
            // carry over.
            LaboratoryController labController = new LaboratoryController(Model);
            if (ldLabDetails != null)
            {
                // Removes any control still shown from a previous opening, so only one details
                // control sits in the grid at a time.
                gridMain.Children.Remove(ldLabDetails);
            }
            ldLabDetails = new LaboratoryDetails { Controller = labController, AllowEditLaboratoryIdOnNew = true};

            gridMain.Children.Add(ldLabDetails);
            Grid.SetColumn(ldLabDetails, 1);
            ldLabDetails.DataContext = labController;
            ldLabDetails.Visibility = Visibility.Visible;

            labController.CurrentLaboratory = lab;
            ldLabDetails.SaveButtonClicked += new SaveButtonClickedHandler(ldLabDetails_SaveButtonClicked);
            IsEditMode = true;
            ldLabDetails.NewEntryButtonVisible = false;
            // The constructor's walk ran before this control existed, so the new control is walked
            // here separately.
            VisualTreeConfigurator.Walk(ldLabDetails);
            editButtonContainer.Visibility = Visibility.Hidden;
            bCancelLabEdit.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Holds the inline details control while it is shown; it is null once the control has been
        /// saved or cancelled.
        /// </summary>
        private LaboratoryDetails ldLabDetails;

        private void ldLabDetails_SaveButtonClicked()
        {
            // The saved (new or edited) laboratory becomes the selection.
            CurrentLab = ldLabDetails.Controller.CurrentLaboratory;
            IsEditMode = false;
            gridMain.Children.Remove(ldLabDetails);
            ldLabDetails = null;
            editButtonContainer.Visibility = Visibility.Visible;
            bCancelLabEdit.Visibility = Visibility.Hidden;
        }

        private void bCancelLabEdit_Click(object sender, RoutedEventArgs e)
        {
            // Expects ldLabDetails to be set, as it is between ShowLaboratoryControl and a save or
            // cancel. When CanClose returns false, the control stays open and edit mode continues.
            if (ldLabDetails.CanClose())
            {
                IsEditMode = false;
                bCancelLabEdit.Visibility = Visibility.Hidden;
                editButtonContainer.Visibility = Visibility.Visible;
                IsEditMode = false;
                gridMain.Children.Remove(ldLabDetails);
                ldLabDetails = null;
            }
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the event to a local means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

}
