/*
 * Drives a patient search-and-edit screen where the first and last name fields act both as live
 * filters over the controller's patient list and as editable values for the selected patient.
 * Selecting a patient copies its fields into the edit fields, and editing them afterwards makes
 * the state dirty. Dirtiness then decides the filtering, the Update, New and Accept captions, and
 * whether those actions are allowed. Commands save, add, delete or hand a patient back through the
 * controller, and events let the view close itself, show add failures and confirm duplicate birth
 * dates. The _skipUpdate flag blocks the CurrentPatient setter while the view refreshes, so
 * filter-driven selection changes never reach the controller.
 */
using System;
using System.Linq.Expressions;
using DentalDB.Controllers;
using DentalDB.DataAccess.Model;
using DentalConfig;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;

namespace DentalDB.ViewModels
{
    public class PatientViewModel : ViewModelBase
    {
        /// <summary>
        /// Default view over the controller's patient list; filtering and current-item moves act on
        /// this view, not on the list itself, and the default view is shared by every binding to
        /// that same collection.
        /// </summary>
        private ICollectionView _patientView;
        private bool _isModifyActionsAvailable;
        private string _firstName;
        private string _lastName;
        private DateTime? _dateOfBirth;

        private string _updateButtonDescription;
        private string _newButtonDescription;
        private string _acceptButtonDescription;

        private RelayCommand _udpdateCommand;
        private RelayCommand _newCommand;
        private RelayCommand _deleteCommand;
        private RelayCommand _acceptCommand;
        private RelayCommand _backCommand;
        private RelayCommand _clearFirstNameCommand;
        private RelayCommand _clearLastNameCommand;
        private RelayCommand _loadCommand;

        public event Action RequestCloseView;
        public event Action<string> AddPatientFailed;

        /// <summary>
        /// Asked before a new patient is created with the same birth date as the selected one;
        /// returning false cancels creation.
        /// </summary>
        public event Func<bool> ConfirmSameDateOfBirthOnNewEntryCreation;

        private PatientController _patientController;

        /// <summary>
        /// While true, the CurrentPatient setter ignores assignments, so current-item changes
        /// caused by Refresh or MoveCurrentTo leave the controller's selection and the edit fields
        /// alone.
        /// </summary>
        private bool _skipUpdate = false;

        /// <summary>
        /// When true, PatientFilter passes every patient regardless of the name fields.
        /// </summary>
        private bool _allowAll = false;

        #region Constructor

        public PatientViewModel(PatientController patientcontroller)
        {
            if (patientcontroller == null)
            {
                throw new ArgumentNullException("patientcontroller");
            }

            _patientController = patientcontroller;
            // The filter only applies once assigned, so the view starts filtered by the initial
            // (empty) names.
            _patientView = CollectionViewSource.GetDefaultView(_patientController.PatientList);
            _patientView.Filter = PatientFilter;

            _udpdateCommand = new RelayCommand(ExecuteUpdate);
            _newCommand = new RelayCommand(ExecuteNew);
            _deleteCommand = new RelayCommand(ExecuteDelete);
            _acceptCommand = new RelayCommand(ExecuteAccept, CanExecuteAccept);
            _backCommand = new RelayCommand(() => OnRequestCloseView());
            _clearFirstNameCommand = new RelayCommand(ClearFirstNameFilter);
            _clearLastNameCommand = new RelayCommand(ClearLastNameFilter);

            _loadCommand = new RelayCommand(ExecuteLoadClick);

            AcceptButtonDescription = ConfigBase.Translation["DentalDB.UI.Patients.Button.Accept.Description"];

            // Fills the edit fields from the controller's current patient, so a selection made
            // before this view model existed is shown immediately.
            UpdatePatientInfo(patientcontroller.CurrentPatient);
        }

        #endregion

        #region Update Filter

        /// <summary>
        /// True only when a patient is selected and an edit field differs from it; for example,
        /// selecting "Anna Berg" and typing "Ann" as first name makes it dirty, while no selection
        /// is never dirty.
        /// </summary>
        private bool IsDirtyState
        {
            get
            {
                return CurrentPatient != null &&
                       (!IsSame(CurrentPatient.FirstName, FirstName)
                       || !IsSame(CurrentPatient.LastName, LastName)
                       || !IsSame(DateOfBirth, CurrentPatient.DateOfBirth));
            }
        }

        /// <summary>
        /// Case-sensitive ordinal comparison that treats two nulls as equal; null and empty string
        /// count as different.
        /// </summary>
        private bool IsSame(string arg1, string arg2)
        {
            if (arg1 == null && arg2 == null)
                return true;
            if ((arg1 != null && arg2 == null) 
                || (arg2 != null && arg1 == null))
                return false;
            return arg1.Equals(arg2);
        }

        /// <summary>
        /// Two missing dates are equal; otherwise the full DateTime value, including time of day,
        /// must match.
        /// </summary>
        private bool IsSame(DateTime? arg1, DateTime? arg2)
        {
            if (!arg1.HasValue && !arg2.HasValue)
                return true;
            if ((arg1.HasValue && !arg2.HasValue)
                || (arg2.HasValue && !arg1.HasValue))
                return false;
            return arg1.Equals(arg2);
        }

        /// <summary>
        /// Runs after every name edit. An unedited selection shows the whole list; otherwise the
        /// names filter it. The selection is re-applied if still visible; if not, the view's
        /// current item moves before the first row while the controller keeps its patient, so
        /// IsDirtyState can still compare against it.
        /// </summary>
        private void UpdateFilterIfNoSelection()
        {
            _skipUpdate = true;
            var tmp = CurrentPatient;
            // Example: with "Anna Berg" selected and unchanged, all patients show; after changing
            // last name to "Be", only patients matching "Anna" and "Be" remain.
            _allowAll = CurrentPatient != null && !IsDirtyState;
            _patientView.Refresh();

            if (tmp != null)
            {
                if (_patientView.Contains(tmp))
                {
                    _patientView.MoveCurrentTo(tmp);
                }
                else
                {
                    var res = _patientView.MoveCurrentToPosition(-1);
                    Console.WriteLine(res);
                }
            }
            _skipUpdate = false;
        }

        /// <summary>
        /// Shows the full list without changing the controller's selection, since _skipUpdate
        /// blocks the setter during the refresh.
        /// </summary>
        private void ResetFilter()
        {
            _skipUpdate = true;
            _allowAll = true;
            _patientView.Refresh();
            _skipUpdate = false;
        }

        /// <summary>
        /// Case-insensitive substring match on each non-empty name field; both must match when both
        /// are set. Example: filter "an" keeps "Anna" and "Johan"; a patient with no first name is
        /// dropped whenever a first-name filter is set.
        /// </summary>
        private bool PatientFilter(object o)
        {
            var patient = o as Patient;
            if (patient == null)
                return false;
            if (_allowAll)
            {
                return true;
            }
            if (!string.IsNullOrEmpty(_firstName))
            {
                if (string.IsNullOrEmpty(patient.FirstName))
                    return false;
                if (!patient.FirstName.ToLowerInvariant().Contains(_firstName.ToLowerInvariant()))
                    return false;
            }
            if (!string.IsNullOrEmpty(_lastName))
            {
                if (string.IsNullOrEmpty(patient.LastName))
                    return false;
                if (!patient.LastName.ToLowerInvariant().Contains(_lastName.ToLowerInvariant()))
                    return false;
            }
            return true;
        }
        #endregion

        #region Public Properties

        public ICollectionView PatientList
        {
            get { return _patientView; }
        }

        public bool IsModifyActionsAvailable
        {
            get 
            {
                // Keeps the buttons enabled in the designer, where no controller selection exists.
                if (IsInDesignMode)
                {
                    return true;
                }
                return _isModifyActionsAvailable; 
            }

            set 
            { 
                _isModifyActionsAvailable = value;
                RaisePropertyChanged(() => IsModifyActionsAvailable);
            }
        }

        /// <summary>
        /// Upper limit for the birth date input, re-read from the local clock on each access.
        /// </summary>
        public DateTime? DateOfBirthMaxDay
        {
            get
            {
                return DateTime.Now;
            }
        }
        public Patient CurrentPatient
        {
            get
            {
                // The controller owns the selection; this view model keeps no copy of it.
                return _patientController.CurrentPatient;
            }
            set
            {
                if (_skipUpdate)
                {
                    return;
                }

                // The controller is updated first, so UpdatePatientInfo's caption helpers see the
                // new selection when they test CurrentPatient and IsDirtyState.
                _patientController.CurrentPatient = value;
                UpdatePatientInfo(value);
            }
        }

        /// <summary>
        /// Writes the backing fields directly, bypassing the public setters, so choosing a patient
        /// does not re-filter the list; OnPatientSet raises the notifications afterwards. Because
        /// the fields now equal the patient, IsDirtyState is false and the New caption takes the
        /// duplicate variant.
        /// </summary>
        private void UpdatePatientInfo(Patient patient)
        {
            if (patient != null)
            {
                _firstName = patient.FirstName;
                _lastName = patient.LastName;
                _dateOfBirth = patient.DateOfBirth;

                UpdateButtonDescription = ConfigBase.Translation.StringFormat("DentalDB.UI.Patients.Button.Update.Description", _lastName, _firstName);
                UpdateAcceptButtonDescription();
                UpdateNewButtonDescription();
            }
            else
            {
                _firstName = null;
                _lastName = null;
                _dateOfBirth = null;

                UpdateButtonDescription = null;
                UpdateAcceptButtonDescription();
                UpdateNewButtonDescription();
            }
            OnPatientSet();
        }

        public string FirstName 
        {
            get
            {
                return _firstName;
            }
            set
            {
                // The value is stored before the refresh and caption updates because both read
                // IsDirtyState, which compares this field against the selected patient.
                _firstName = value;
                RaisePropertyChanged(() => FirstName);
                RaisePropertyChanged(() => CanExecuteUpdate);
                RaisePropertyChanged(() => IsPatientDataEntered);
                UpdateFilterIfNoSelection();
                UpdateAcceptButtonDescription();
                UpdateNewButtonDescription();
            }
        }
        
        public int? Id 
        {
            get
            {
                // Comes from the selected patient's composite Id; null when nothing is selected.
                if (CurrentPatient != null)
                    return CurrentPatient.Id.PatientId;
                else
                    return null;
            }
        }

        public string LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                _lastName = value;

                RaisePropertyChanged(() => LastName);
                RaisePropertyChanged(() => CanExecuteUpdate);
                RaisePropertyChanged(() => IsPatientDataEntered);
                UpdateFilterIfNoSelection();
                UpdateAcceptButtonDescription();
                UpdateNewButtonDescription();
            }
        }

        public DateTime? DateOfBirth
        {
            get
            {
                return _dateOfBirth;
            }
            set
            {
                // Birth date is not a filter criterion, so no refresh happens, and the Accept
                // caption depends only on the names, so it is left unchanged.
                _dateOfBirth = value;

                RaisePropertyChanged(() => DateOfBirth);
                RaisePropertyChanged(() => CanExecuteUpdate);
                UpdateNewButtonDescription();
            }
        }
        public bool IsPatientDataEntered
        {
            get
            {
                // A birth date alone does not count as entered data.
                return !string.IsNullOrEmpty(FirstName) || !string.IsNullOrEmpty(LastName);
            }
        }

        
        public string UpdateButtonDescription
        {
            get
            {
                return _updateButtonDescription;
            }
            set
            {
                _updateButtonDescription = value;
                RaisePropertyChanged(() => UpdateButtonDescription);
            }
        }

        public string NewButtonDescription
        {
            get
            {
                return _newButtonDescription;
            }
            set
            {
                _newButtonDescription = value;
                RaisePropertyChanged(() => NewButtonDescription);
            }
        }

        public string AcceptButtonDescription
        {
            get
            {
                return _acceptButtonDescription;
            }
            set
            {
                _acceptButtonDescription = value;
                RaisePropertyChanged(() => AcceptButtonDescription);
            }
        }

        
        public bool CanExecuteUpdate
        {
            get
            {
                 // Re-raised by every edit setter and by OnPatientSet so bound controls track it;
                 // true only for a selected, edited patient that still has at least one name.
                 return IsModifyActionsAvailable 
                     && CurrentPatient != null 
                     && IsPatientDataEntered
                     && IsDirtyState;
            }
        }

        #endregion

        #region Commands

        public ICommand UpdateCommand
        {
            get { return _udpdateCommand; }
        }

        public ICommand NewCommand
        {
            get { return _newCommand; }
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
        }

        public ICommand AcceptCommand
        {
            get { return _acceptCommand; }
        }

        public ICommand BackCommand
        {
            get { return _backCommand; }
        }

        public ICommand ClearFirstNameCommand
        {
            get { return _clearFirstNameCommand; }
        }

        public ICommand ClearLastNameCommand
        {
            get { return _clearLastNameCommand; }
        }

        public ICommand LoadCommand
        {
            get { return _loadCommand; }
        }
        #endregion

        #region Command Execution

        /// <summary>
        /// Requires a selection, as CurrentPatient is dereferenced unchecked. After saving, the
        /// entity matches the fields, so the state is clean and the full list is shown.
        /// </summary>
        private void ExecuteUpdate()
        {
            CurrentPatient.LastName = LastName;
            CurrentPatient.FirstName = FirstName;
            CurrentPatient.DateOfBirth = DateOfBirth;
            _patientController.SaveCurrent();
            _allowAll = true;
            ResetFilter();
        }

        /// <summary>
        /// Creates a patient from the edit fields. With a selection and a matching non-null birth
        /// date the user must confirm first; a null birth date skips the check. AddPatient reports
        /// failure through a non-empty message rather than an exception.
        /// </summary>
        private void ExecuteNew()
        {
            var message = "";
            if (CurrentPatient != null)
            {
                if (DateOfBirth.HasValue && IsSame(DateOfBirth, CurrentPatient.DateOfBirth))
                {
                    if (!OnConfirmSameDateOfBirthOnNewEntryCreation())
                    {
                        return;
                    }
                }
            }
            
            var retpatient = _patientController.AddPatient(FirstName, LastName, DateOfBirth, out message);
            if (string.IsNullOrEmpty(message))
            {
                if (retpatient != null)
                {
                    // Backing fields are written so the names shown come from the returned
                    // patient, without re-filtering.
                    _firstName = retpatient.FirstName;
                    _lastName = retpatient.LastName;
                }
                OnPatientSet();
                _allowAll = true;
                ResetFilter();
            }
            else
            {
                OnPatientAddFailed(message);
            }
        }

        /// <summary>
        /// Raises every field-dependent property; modify actions follow whether the controller
        /// currently holds a patient.
        /// </summary>
        private void OnPatientSet()
        {
            RaisePropertyChanged(() => FirstName);
            RaisePropertyChanged(() => LastName);
            RaisePropertyChanged(() => DateOfBirth);
            RaisePropertyChanged(() => Id);
            RaisePropertyChanged(() => IsPatientDataEntered);
            RaisePropertyChanged(() => CurrentPatient);
            RaisePropertyChanged(() => CanExecuteUpdate);
            // Read from the controller rather than CurrentPatient, though both return the same
            // value.
            IsModifyActionsAvailable = (_patientController.CurrentPatient != null);
        }
        
        private void ExecuteDelete()
        {
            var currentPatient = CurrentPatient;
            if (currentPatient != null)
            {
                _patientController.RemovePatient(currentPatient);
            }
            // Goes through the setter (not skipped here), which clears the edit fields and
            // captions as well as the controller's selection.
            CurrentPatient = null;
            _allowAll = true;
            ResetFilter();
        }

        /// <summary>
        /// With no selection, a patient is created from the fields first; a failed add reports the
        /// message and keeps the view open. Otherwise the selected or new patient is handed to the
        /// controller and the view is asked to close.
        /// </summary>
        private void ExecuteAccept()
        {
            var patient = CurrentPatient;
            if (patient == null)
            {
                var message = "";
                patient = _patientController.AddPatient(FirstName, LastName, DateOfBirth, out message);
                if (!string.IsNullOrEmpty(message))
                {
                    OnPatientAddFailed(message);
                    return;
                }
            }
            _patientController.PropagatePatient(patient);
            OnRequestCloseView();
        }

        private bool CanExecuteAccept()
        {
            // Example: a selected patient edited to "Ann" blocks Accept until it is updated or
            // added as new; with no selection, typing any name allows Accept, which then creates
            // the patient.
            return IsPatientDataEntered && (CurrentPatient == null || !IsDirtyState);
        }

        private void ClearFirstNameFilter()
        {
            // The setter re-filters before the selection check; clearing the last remaining name
            // also drops the selection.
            FirstName = null;
            if (CurrentPatient != null && String.IsNullOrEmpty(LastName))
            {
                CurrentPatient = null;
            }
        }

        private void ClearLastNameFilter()
        {
            LastName = null;
            if (CurrentPatient != null && String.IsNullOrEmpty(FirstName))
            {
                CurrentPatient = null;
            }
        }

        private void ExecuteLoadClick()
        {
            // Only an unedited selection can be loaded; otherwise the command silently does
            // nothing.
            if (CurrentPatient != null && !IsDirtyState)
            {
                _patientController.PropagatePatient(CurrentPatient);
                OnRequestCloseView();
            }
        }

        private void UpdateAcceptButtonDescription()
        {
            // With no selection and a name typed, Accept will create a patient, so the "new"
            // caption is used.
            if (CurrentPatient == null && 
                (!String.IsNullOrEmpty(LastName) || !String.IsNullOrEmpty(FirstName)))
            {
                AcceptButtonDescription = ConfigBase.Translation["DentalDB.UI.Patients.Button.Accept.Description.New"];
            }
            else
            {
                AcceptButtonDescription = ConfigBase.Translation["DentalDB.UI.Patients.Button.Accept.Description"];
            }
        }

        /// <summary>
        /// Three captions formatted with last then first name: edited selection adds a new patient,
        /// unedited selection duplicates it, and no selection creates a plain new one.
        /// </summary>
        private void UpdateNewButtonDescription()
        {
            if (CurrentPatient != null)
            {
                if (IsDirtyState)
                {
                    NewButtonDescription = ConfigBase.Translation.StringFormat("DentalDB.UI.Patients.Button.New_Add.Description", LastName, FirstName);
                }
                else
                {
                    NewButtonDescription = ConfigBase.Translation.StringFormat("DentalDB.UI.Patients.Button.New_Duplicate.Description", LastName, FirstName);
                }
            }
            else
            {
                NewButtonDescription = ConfigBase.Translation.StringFormat("DentalDB.UI.Patients.Button.New.Description", LastName, FirstName);
            }
        }
        #endregion

        #region Event Handling

        private void OnRequestCloseView()
        {
            // Copying the delegate first means a handler removed between the check and the call
            // cannot cause a null invocation.
            var handler = RequestCloseView;
            if (handler != null)
            {
                handler();
            }
        }

        private void OnPatientAddFailed(string message)
        {
            var handler = AddPatientFailed;
            if (handler != null)
            {
                handler(message);
            }
        }

        private bool OnConfirmSameDateOfBirthOnNewEntryCreation()
        {
            var handler = ConfirmSameDateOfBirthOnNewEntryCreation;
            if (handler != null)
            {
                return handler();
            }
            // With no subscriber, creation proceeds unconfirmed.
            return true;
        }
        #endregion
    }
}
