/*
 * Presents an editable, filterable list of technicians on top of a TechnicianController, which
 * owns both the list and the current selection. The FirstName and LastName fields edit the
 * selected technician and also act as a case-insensitive substring filter on the list's collection
 * view. While a selected technician's names are unchanged, the filter lets every row through.
 * Commands update, add, delete, accept or load through the controller, and each change recomputes
 * the button captions from the translation table. The _skipUpdate flag drops any set of
 * CurrentTechnician made while the view is being refreshed, so a refresh cannot replace the
 * selection or overwrite the typed names.
 */
using DentalDB.Controllers;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using DentalConfig;
using DentalDB.DataAccess.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.CommandWpf;

namespace DentalDB.ViewModels
{
   public class TechnicianViewModel : ViewModelBase
    {
        private ICollectionView _technicianView;
        public ICollectionView TechnicianList
        {
            get { return _technicianView; }
        }

        private bool _isModifyActionsAvailable;
        public bool IsModifyActionsAvailable
        {
            get
            {
                // In the designer, modify actions render as available, whatever the field holds.
                if (IsInDesignMode)
                    return true;

                return _isModifyActionsAvailable;
            }
            set
            {
                _isModifyActionsAvailable = value;
                RaisePropertyChanged(() => IsModifyActionsAvailable);
            }
        }
        /// <summary>
        /// The selection lives in the controller; this property only reads and writes it there. The
        /// controller is updated before the fields are refreshed, because UpdateTechnicianDetails
        /// reads CurrentTechnician back when it builds the captions.
        /// </summary>
        public Technician CurrentTechnician
        {
            get { return _technicianController.CurrentTechnician; }
            set
            { 
                if(_skipUpdate)
                    return;

                ////notify the controller
                _technicianController.CurrentTechnician = value;

                UpdateTechnicianDetails(value);

            }
        }
        /// <summary>
        /// Names go straight into the backing fields, bypassing the FirstName and LastName setters,
        /// so no filter refresh runs here; OnTechnicianSet raises all the notifications at the end.
        /// A null technician clears the names, the typed id and the update caption.
        /// </summary>
        private void UpdateTechnicianDetails(Technician technician)
        {
            if (technician != null)
            {
                //update the properties of the view model
                _firstName = technician.FirstName;
                _lastName = technician.LastName;
                UpdateButtonDescription = ConfigBase.Translation.StringFormat(
                    "DentalDB.UI.Technicians.Button.Update.Description",
                    _lastName, _firstName);

                UpdateAcceptButtonDescription();
                UpdateNewButtonDescription();
            }
            else
            {
                _firstName = null;
                _lastName = null;
                // The typed id is cleared only when there is no selection; with a selection, the
                // Id getter reports the technician's own id anyway.
                _id = null;
                UpdateButtonDescription = null;
                UpdateAcceptButtonDescription();
                UpdateNewButtonDescription();
            }

            ////update USER INTERFACE
            OnTechnicianSet();
        }

        private string _firstName;
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                _firstName = value;

                RaisePropertyChanged(() => FirstName);
                RaisePropertyChanged(() => CanExecuteUpdate);
                RaisePropertyChanged(() => IsTechnicianDataEntered);

                // Each edit re-filters the list. With a selected technician whose names still
                // match the fields, every row stays visible.
                UpdateFilterIfNoSelection();

                UpdateAcceptButtonDescription();
                UpdateNewButtonDescription();
            }
        }

        private int? _id;
        /// <summary>
        /// Exposed as text for binding. A selected technician's id always wins over the typed _id.
        /// The setter clears _id on null or empty input and throws a translated error on
        /// non-numeric text or values below 1. For example, "0" fails the positive-id rule and "12"
        /// stores 12. Setting Id raises no change notice.
        /// </summary>
        public string Id
        {
            get
            {
                if (CurrentTechnician != null)
                    return "" + CurrentTechnician.Id.TechnicianId;
                if (!_id.HasValue)
                    return null;
                return _id.Value.ToString();
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    _id = null;
                    return;
                }
                int tryId = 0;
                if (!int.TryParse(value, out tryId))
                    throw new Exception(ConfigBase.Translation["ErrorTechnicianInvalidId"]);

                if (tryId < 1)
                    throw new Exception(ConfigBase.Translation["ErrorPositiveIdConstraint"]);

                _id = tryId;
            }
        }

        private string _lastName;
        public string LastName
        {
            get { return _lastName; }
            set
            {
                _lastName = value;

                RaisePropertyChanged(() => LastName);
                RaisePropertyChanged(() => CanExecuteUpdate);
                RaisePropertyChanged(() => IsTechnicianDataEntered);


                UpdateFilterIfNoSelection();
                UpdateAcceptButtonDescription();
                UpdateNewButtonDescription();
            }
        }

        public bool IsTechnicianDataEntered
        {
            get
            {
                // Either name is enough; whitespace-only text counts as entered.
                return !String.IsNullOrEmpty(FirstName) || !String.IsNullOrEmpty(LastName);
            }
        }

        private string _updateButtonDescription;
        public string UpdateButtonDescription
        {
            get { return _updateButtonDescription; }
            set 
            { 
                _updateButtonDescription = value;
                RaisePropertyChanged(() => UpdateButtonDescription);
            }
        }

        private string _newButtonDescription;
        public string NewButtonDescription
        {
            get { return _newButtonDescription; }

            set
            {
                _newButtonDescription = value;
                RaisePropertyChanged(() => NewButtonDescription);
            }
        }

        private string _acceptButtonDescription;
        public string AcceptButtonDescription
        {
            get { return _acceptButtonDescription; }
            set
            {
                _acceptButtonDescription = value;
                RaisePropertyChanged(() => AcceptButtonDescription);
            }
        }


        /// <summary>
        /// True only when modify actions are available, a technician is selected, a name is entered
        /// and it differs from the stored one. For example, with "Ann Lee" selected, changing the
        /// last name field to "Li" makes this true.
        /// </summary>
        public bool CanExecuteUpdate
        {
            get
            {
                return IsModifyActionsAvailable
                    && CurrentTechnician != null &&
                    IsTechnicianDataEntered &&
                    IsDirtyState
                    ;
            }
        }

        private RelayCommand _udpdateCommand;
        public ICommand UpdateCommand
        {
            get { return _udpdateCommand; }
        }

        private RelayCommand _newCommand;
        public ICommand NewCommand
        {
            get { return _newCommand; }
        }

        private RelayCommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
        }

        private RelayCommand _acceptCommand;
        public ICommand AcceptCommand
        {
            get { return _acceptCommand; }
        }

        private RelayCommand _backCommand;
        public ICommand BackCommand
        {
            get { return _backCommand; }

        }

        private RelayCommand _clearFirstNameCommand;
        public ICommand ClearFirstNameCommand
        {
            get { return _clearFirstNameCommand; }
        }

        private RelayCommand _clearLastNameCommand;
        public ICommand ClearLastNameCommand
        {
            get { return _clearLastNameCommand; }
        }

        private RelayCommand _loadCommand;
        public ICommand LoadCommand
        {
            get { return _loadCommand; }
        }

        /// <summary>
        /// Raised by Back, by a successful Accept and by Load.
        /// </summary>
        public event Action RequestCloseView;

        /// <summary>
        /// Carries the message the controller returned from AddTechnician.
        /// </summary>
        public event Action<string> AddTechnicianFailed;

        public TechnicianViewModel(TechnicianController techniciancontroller)
        {
            if (techniciancontroller == null)
                throw new ArgumentNullException("techniciancontroller");

            this._technicianController = techniciancontroller;
            // GetDefaultView returns the same view for the same collection, so this Filter applies
            // wherever that default view of the controller's list is shown.
            this._technicianView = CollectionViewSource.GetDefaultView(_technicianController.TechnicianList);
            this._technicianView.Filter = TechnicianFilter;

            _udpdateCommand = new RelayCommand(ExecuteUpdate);
            _newCommand = new RelayCommand(ExecuteNew);
            _deleteCommand = new RelayCommand(ExecuteDelete);
            // Accept is the only command created with a CanExecute predicate; the others run
            // whenever invoked.
            _acceptCommand = new RelayCommand(ExecuteAccept, CanExecuteAccept);
            _backCommand = new RelayCommand(() => OnRequestCloseView());
            _clearFirstNameCommand = new RelayCommand(ClearFirstNameFilter);
            _clearLastNameCommand = new RelayCommand(ClearLastNameFilter);
            _loadCommand = new RelayCommand(ExecuteLoadClick);


            // This is the default caption, which UpdateTechnicianDetails may replace straight
            // after.
            AcceptButtonDescription = ConfigBase.Translation["DentalDB.UI.Technicians.Button.Accept.Description"];

            UpdateTechnicianDetails(techniciancontroller.CurrentTechnician);
        }

        /// <summary>
        /// Always false without a selection. The comparison is ordinal and case-sensitive, so
        /// editing "ann" to "Ann" counts as a change.
        /// </summary>
        private bool IsDirtyState
        {
            get
            {
                return CurrentTechnician != null && 
                    (!IsSame(CurrentTechnician.FirstName, FirstName) || !IsSame(CurrentTechnician.LastName, LastName));
            }
        }
        /// <summary>
        /// Two nulls match, but null and "" differ, so a technician stored with a null name looks
        /// changed once the field holds "".
        /// </summary>
        private bool IsSame(string arg1, string arg2)
        {
            if (arg1 == null && arg2 == null)
                return true;
            if ((arg1 != null && arg2 == null) || (arg2 != null && arg1 == null))
                return false;
            return arg1.Equals(arg2);
        }
        private bool IsSame(DateTime? arg1, DateTime? arg2)
        {
            if (!arg1.HasValue && !arg2.HasValue)
                return true;
            if ((arg1.HasValue && !arg2.HasValue) || (arg2.HasValue && !arg1.HasValue))
                return false;
            return arg1.Equals(arg2);
        }
       

        private bool _skipUpdate;
        /// <summary>
        /// Read by TechnicianFilter; while true, every Technician passes whatever the name fields
        /// hold.
        /// </summary>
        private bool _allowAll;
        private TechnicianController _technicianController;

        /// <summary>
        /// Filtering is switched off while a selected technician's names are unchanged. After the
        /// refresh, the selection is restored if it is still visible and the view's current item is
        /// cleared otherwise. _skipUpdate covers the whole sequence.
        /// </summary>
        private void UpdateFilterIfNoSelection()
        {
            _skipUpdate = true;

            var backup = CurrentTechnician;

            // For example, with "Ann Lee" selected and the fields at Ann and Lee, all rows show.
            // Typing "Le" makes the state dirty, so rows are filtered by "Ann" and "Le"; Lee still
            // matches and stays current.
            _allowAll = CurrentTechnician != null && !IsDirtyState;

            _technicianView.Refresh();

            if (backup != null)
            {
                if (_technicianView.Contains(backup))
                {
                    _technicianView.MoveCurrentTo(backup);
                }
                else
                {
                    // Position -1 leaves the view with no current item. Any set of
                    // CurrentTechnician this triggers is dropped under _skipUpdate, so the
                    // controller keeps its selection.
                    bool unselected = _technicianView.MoveCurrentToPosition(-1);
                    Console.WriteLine(unselected);
                }
            }



            _skipUpdate = false;
        }
        /// <summary>
        /// Shows every row without restoring a selection. _allowAll stays true until the next name
        /// edit runs UpdateFilterIfNoSelection.
        /// </summary>
        private void ResetFilter()
        {
            _skipUpdate = true;

            _allowAll = true;

            _technicianView.Refresh();
        
            _skipUpdate = false;

        }
        /// <summary>
        /// The filter reads the backing fields, and an empty field sets no constraint. Matching is
        /// a lowercase substring test: "an" matches "Jordan" and "ANNA". A technician with no last
        /// name is rejected as soon as the last-name field has text.
        /// </summary>
        private bool TechnicianFilter(object o)
        {
            Technician technician = o as Technician;
            if (technician == null)
                return false;

            if (_allowAll)
                return true;

            if (!String.IsNullOrEmpty(_firstName))
            {
                if (String.IsNullOrEmpty(technician.FirstName))
                    return false;
                if (!technician.FirstName.ToLowerInvariant().Contains(_firstName.ToLowerInvariant()))
                    return false;
            }

            if (!String.IsNullOrEmpty(_lastName))
            {
                if (String.IsNullOrEmpty(technician.LastName))
                    return false;
                if (!technician.LastName.ToLowerInvariant().Contains(_lastName.ToLowerInvariant()))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only the names are copied into the selected technician (grabId is false); the controller
        /// then saves it.
        /// </summary>
        private void ExecuteUpdate()
        {
            UpdateTechnician(CurrentTechnician, false);
            _technicianController.SaveCurrent();
            _allowAll = true;
            ResetFilter();
        }

        /// <summary>
        /// Builds the technician from the fields, including a typed id. A non-empty message from
        /// the controller means the add failed and is passed to AddTechnicianFailed. On success the
        /// typed id is cleared and the bindings are refreshed.
        /// </summary>
        private void ExecuteNew()
        {
            string message = "";
            Technician newTechnician = new Technician();
            UpdateTechnician(newTechnician, true);

            _technicianController.AddTechnician(newTechnician, out message);

            if (String.IsNullOrEmpty(message))
            {
                _id = null;
                OnTechnicianSet();
                _allowAll = true;
                ResetFilter();
            }
            else
            {
                OnTechnicianAddFailed(message);
            }
        }

        private void UpdateTechnician(Technician technician, bool grabId)
        {
            // Without a typed id, TechnicianId keeps the value a new Technician starts with.
            if (grabId && _id.HasValue)
                technician.TechnicianId = _id.Value;
            technician.FirstName = FirstName;
            technician.LastName = LastName;
        }


        /// <summary>
        /// Raises every property that depends on the selection or the names, then sets
        /// IsModifyActionsAvailable from whether the controller holds a technician.
        /// </summary>
        private void OnTechnicianSet()
        {
            RaisePropertyChanged(() => FirstName);
            RaisePropertyChanged(() => LastName);
            RaisePropertyChanged(() => Id);
            RaisePropertyChanged(() => IsTechnicianDataEntered);

            RaisePropertyChanged(() => CurrentTechnician);
            RaisePropertyChanged(() => CanExecuteUpdate);

            IsModifyActionsAvailable = _technicianController.CurrentTechnician != null;

        }
        private void ExecuteDelete()
        {
            // The technician is kept before the setter runs, because setting CurrentTechnician to
            // null clears the fields and captions.
            var backup = CurrentTechnician;
            if (backup != null)
                _technicianController.RemoveTechnician(backup);

            CurrentTechnician = null;

            _allowAll = true;
            ResetFilter();
        }

        /// <summary>
        /// With no selection, a technician is first added from the fields; if that fails, nothing
        /// is propagated and the view stays open. With a selection, CanExecuteAccept has already
        /// ruled out unsaved edits.
        /// </summary>
        private void ExecuteAccept()
        {
            Technician tech = CurrentTechnician;
            if (tech == null)
            {
                string message;
                Technician newTechnician = new Technician();
                UpdateTechnician(newTechnician, true);
                _technicianController.AddTechnician(newTechnician, out message);
                if (!String.IsNullOrEmpty(message))
                {
                    OnTechnicianAddFailed(message);
                    return;
                }
            }
            _technicianController.PropagateTechnician();

            OnRequestCloseView();
        }

        private bool CanExecuteAccept()
        {
            // Enabled for an unchanged selection, or for no selection with a name typed, which
            // Accept then adds. It is disabled while a selected technician has edited names.
            return IsTechnicianDataEntered && (CurrentTechnician == null || !IsDirtyState);
        }

        /// <summary>
        /// The FirstName setter re-filters. Once both names are empty, the selection is dropped as
        /// well, which also resets the captions.
        /// </summary>
        private void ClearFirstNameFilter()
        {
            FirstName = null;
            if(CurrentTechnician != null && String.IsNullOrEmpty(LastName))
                CurrentTechnician =null;
        }
        private void ClearLastNameFilter()
        {
            LastName = null;
            if (CurrentTechnician != null && String.IsNullOrEmpty(FirstName))
                CurrentTechnician = null;
        }

        /// <summary>
        /// Acts only on an unchanged selection; otherwise the click does nothing.
        /// </summary>
        private void ExecuteLoadClick()
        {
            if (CurrentTechnician != null && !IsDirtyState)
            {
                _technicianController.PropagateTechnician();
                OnRequestCloseView();
            }
        }

        /// <summary>
        /// The "New" caption appears only when nothing is selected and a name is typed.
        /// </summary>
        private void UpdateAcceptButtonDescription()
        {
            if (CurrentTechnician == null)
            {
                if (!String.IsNullOrEmpty(LastName) || !String.IsNullOrEmpty(FirstName))
                {
                    AcceptButtonDescription = ConfigBase.Translation["DentalDB.UI.Technicians.Button.Accept.Description.New"];
                    return;
                }
            }

            AcceptButtonDescription = ConfigBase.Translation["DentalDB.UI.Technicians.Button.Accept.Description"];

        }

        /// <summary>
        /// Picks one of three captions, each formatted with last name then first name: add for an
        /// edited selection, duplicate for an unchanged one, and new with no selection.
        /// </summary>
        private void UpdateNewButtonDescription()
        {
            if (CurrentTechnician != null)
            {
                if (IsDirtyState)
                    NewButtonDescription = ConfigBase.Translation.StringFormat(
                            "DentalDB.UI.Technicians.Button.New_Add.Description",
                            LastName, FirstName);
                else
                {
                    NewButtonDescription = ConfigBase.Translation.StringFormat(
                            "DentalDB.UI.Technicians.Button.New_Duplicate.Description",
                            LastName, FirstName);
                }
                return;
            }


            NewButtonDescription = ConfigBase.Translation.StringFormat(
                "DentalDB.UI.Technicians.Button.New.Description",
                LastName, FirstName);

        }


        private void OnRequestCloseView()
        {
            if (RequestCloseView != null)
                RequestCloseView();
        }

        private void OnTechnicianAddFailed(string message)
        {
            if (AddTechnicianFailed != null)
                AddTechnicianFailed(message);
        }
    }
}
