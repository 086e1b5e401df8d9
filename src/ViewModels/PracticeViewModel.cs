/*
 * Drives a practice picker-and-editor view: it exposes sorted and filtered collection views over
 * the controller's languages, countries and practices, copies the selected practice into editable
 * fields, and offers commands to update, add, delete, load or accept a practice. The selection
 * lives in the PracticeController's CurrentPractice. UpdatePracticeDetails copies it into the
 * backing fields, and the field setters compare against it through IsDirtyState to decide which
 * commands and button texts apply. Typing a name doubles as a search: the Name setter refreshes
 * the practice view, with _skipUpdate guarding the selection during that refresh. Results and
 * failures go out through events and a messenger dialog rather than return values.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using DentalConfig;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.DentalObjects.Controllers;
using DentalDB.DentalObjects.Utils.Comparer;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;

namespace DentalDB.ViewModels
{
    public class PracticeViewModel : ViewModelBase
    {
        /// <summary>
        /// Accepts one or more local-part characters (word characters and the listed symbols), an
        /// @, then letters, digits, dots or hyphens. Callers pass RegexOptions.IgnoreCase, so the
        /// A-Z range also covers lowercase domains. RequiredFieldsFilled and the Email setter both
        /// use it, so they apply the same rule.
        /// </summary>
        private static readonly string emailRegex = @"^[\w!#$%&'*+/=?`{|}~^.-]+@[A-Z0-9.-]+$";
        private ICollectionView _languagesView;
        private ICollectionView _countriesView;
        private ICollectionView _practiceView;
        /// <summary>
        /// Backing value for IsModifyActionsAvailable; OnPracticeSet sets it true exactly when the
        /// controller has a current practice.
        /// </summary>
        private bool _isModifyActionsAvailable;

        /// <summary>
        /// These are views rather than the raw lists, so bound controls see the configured sort and
        /// grouping.
        /// </summary>
        public ICollectionView Languages
        {
            get { return _languagesView; }
        }

        public ICollectionView Countries
        {
            get { return _countriesView; }
        }

        public ICollectionView PracticeList
        {
            get
            {
                return _practiceView;
            }
        }

        public bool IsModifyActionsAvailable
        {
            get
            {
                // The designer has no controller state, so it always shows the modify actions
                // enabled.
                if (IsInDesignMode) return true;
                return _isModifyActionsAvailable;
            }
            set
            {
                _isModifyActionsAvailable = value;
                RaisePropertyChanged(() => IsModifyActionsAvailable);
            }
        }

        #region Click Handlers
        public ICommand UpdateCommand
        {
            get
            {
                return _udpdateCommand;
            }
        }
        public ICommand NewCommand
        {
            get
            {
                return _newCommand;
            }
        }
        public ICommand DeleteCommand
        {
            get
            {
                return _deleteCommand;
            }
        }

        public ICommand AcceptCommand
        {
            get
            {
                return _acceptCommand;
            }
        }

        public ICommand BackCommand
        {
            get
            {
                return _backCommand;
            }
        }

        public ICommand ClearNameCommand
        {
            get
            {
                return _clearNameCommand;
            }
        }

        public ICommand LoadCommand
        {
            get
            {
                return _loadCommand;
            }
        }

        public ICommand ClearCustomerSettingsCommand
        {
            get
            {
                return _clearCustomerSettingsCommand;
            }
        }
        #endregion

        #region Private Vars
        /// <summary>
        /// Each command is created once in the constructor and is only read through the properties
        /// above.
        /// </summary>
        private RelayCommand _udpdateCommand;
        private RelayCommand _newCommand;
        private RelayCommand _deleteCommand;
        private RelayCommand _acceptCommand;
        private RelayCommand _backCommand;
        private RelayCommand _clearNameCommand;
        private RelayCommand _loadCommand;
        private RelayCommand _clearCustomerSettingsCommand;

        #endregion

        #region Delegates
        /// <summary>
        /// Fires when a close command was called
        /// </summary>
        public event Action RequestCloseView;

        /// <summary>
        /// Fires on failue of adding a new practice
        /// </summary>
        public event Action<string> AddPracticeFailed;

        /// <summary>
        /// Fires on failure of client specific settings clean up
        /// </summary>
        public event Action<string> ClearPracticeSettingsFailed;
        /// <summary>
        /// Fires when cleaning up client specific setting succeed
        /// </summary>
        public event Action ClearPracticeSettingsDone;

        
        #endregion
        /// <summary>
        /// Holds the selection (CurrentPractice) and the source lists; every view and command in
        /// this class reads from it.
        /// </summary>
        private PracticeController _practiceController;
        /// <summary>
        /// Id typed by the user for a new practice. The Id getter ignores it while a practice is
        /// selected, and only UpdatePractice uses it, when adding.
        /// </summary>
        private int? _id;
        private string _name;
        private string _street;
        private Country _country;
        private Language _language;
        private string _zip;
        private string _city;
        private string _email;
        private string _updateButtonDescription;
        private string _newButtonDescription;
        private string _acceptButtonDescription;
        /// <summary>
        /// Wires the collection views, commands, sorting and grouping. It then loads the
        /// controller's current practice, or clears the fields when there is none, so the form
        /// opens showing the existing selection.
        /// </summary>
        public PracticeViewModel(PracticeController practiceController)
        {
            _practiceController = practiceController;

            // GetDefaultView returns the default view shared by every binding to the same
            // collection. The filter, sort and grouping set here therefore apply wherever these
            // lists are bound through their default view.
            _languagesView = CollectionViewSource.GetDefaultView(_practiceController.Languages);
            _countriesView = CollectionViewSource.GetDefaultView(_practiceController.Countries);
            _practiceView = CollectionViewSource.GetDefaultView(_practiceController.PracticeList);
            // The filter reads _allowAll and _name, so a change to either only takes effect on the
            // next Refresh of this view.
            _practiceView.Filter = PracticeFilter;
            _udpdateCommand = new RelayCommand(ExecuteUpdate);
            _newCommand = new RelayCommand(ExecuteNew);
            _deleteCommand = new RelayCommand(ExecuteDelete);
            _acceptCommand = new RelayCommand(ExecuteAccept, CanExecuteAccept);
            _backCommand = new RelayCommand(() => OnRequestCloseView());
            _loadCommand = new RelayCommand(ExecuteLoadClick);
            _clearNameCommand = new RelayCommand(ClearNameFilter);
            _clearCustomerSettingsCommand = new RelayCommand(ClearCustomerSettings);
            // Starting text only; UpdatePracticeDetails below recalculates it from the selection.
            AcceptButtonDescription = ConfigBase.Translation["DentalDB.UI.Practices.Button.Accept.Description"];

            // Sorting runs before grouping; both read the same configuration settings and the same
            // .sort files.
            SortLanguageView();
            SortCountryView();
            GroupCountryView();
            GroupLanguageView();
            
            UpdatePracticeDetails(practiceController.CurrentPractice);
        }


        /// <summary>
        /// Name must be non-blank. Email is checked only when the configuration requires it: it
        /// must be non-blank and either equal the configured keyword, ignoring case, or match
        /// emailRegex. For example, with a keyword of 'none' configured, an Email of 'NONE' counts
        /// as filled.
        /// </summary>
        private bool RequiredFieldsFilled()
        {
            var allFilled = true;
            allFilled &= !String.IsNullOrWhiteSpace(Name);
            if (Config.ApplicationSettings.PracticeRequireEmail)
            {
                string acceptEmail = Config.ApplicationSettings.AcceptKeywordAsValidEmail;
                bool acceptAll = !string.IsNullOrEmpty(acceptEmail) &&
                                 acceptEmail.Equals(Email, StringComparison.InvariantCultureIgnoreCase);
                allFilled &= !String.IsNullOrWhiteSpace(Email) && ( acceptAll || Regex.IsMatch(Email, emailRegex, RegexOptions.IgnoreCase));
            }
            return allFilled;
        }

        /// <summary>
        /// Null and empty count as equal: (null, "") gives true and ("a", null) gives false.
        /// Otherwise the comparison is ordinal and case-sensitive, so "Main St" and "main st"
        /// differ.
        /// </summary>
        private bool IsSame(string arg1, string arg2)
        {
            if (string.IsNullOrEmpty(arg1) && string.IsNullOrEmpty(arg2))
                return true;
            if ((arg1 != null && arg2 == null) || (arg2 != null && arg1 == null))
                return false;
            return arg1.Equals(arg2);
        }
        /// <summary>
        /// True when a practice is selected and any editable field no longer matches it. Language
        /// and country are compared by short name, so a different Language object with the same
        /// ShortName is not a change. Without a selection this is always false.
        /// </summary>
        private bool IsDirtyState
        {
            get
            {
                var languageShortName = Language == null ? null : Language.ShortName;
                return CurrentPractice != null &&
                       (!IsSame(CurrentPractice.PracticeName, Name) ||
                        !IsSame(CurrentPractice.EMail, Email) ||
                        !IsSame(CurrentPractice.PracticeLanguage, languageShortName) ||
                        !IsSameAddress(CurrentPractice.PracticeAddress));
            }
        }

        /// <summary>
        /// With no stored address, the fields match only when all of them are empty. Otherwise
        /// street, zip, city and the country short name are compared one by one with IsSame.
        /// </summary>
        private bool IsSameAddress(Address address)
        {
            if (address == null)
                return Country == null && string.IsNullOrEmpty(Street) && string.IsNullOrEmpty(Zip) &&
                       string.IsNullOrEmpty(City) && Country == null;
            if (!IsSame(address.Street, Street))
                return false;
            if (!IsSame(address.Zip, Zip))
                return false;
            if (!IsSame(address.City, City))
                return false;
            var countryShortName = Country == null ? null : Country.ShortName;
            if (!IsSame(address.Country, countryShortName))
                return false;
            return true;
        }

        /// <summary>
        /// When true, the practice view shows every entry regardless of the typed name.
        /// UpdateFilterIfNoSelection and the command handlers set it before a refresh.
        /// </summary>
        private bool _allowAll = false;
        /// <summary>
        /// Decides list visibility. A non-Practice item, or one whose id is Int32.MaxValue, is
        /// hidden even when _allowAll is set. Otherwise the typed name filters by case-insensitive
        /// substring: with _name 'mil', 'Smile Dental' stays and an entry with no name is hidden.
        /// An empty name shows everything.
        /// </summary>
        private bool PracticeFilter(object o)
        {
            var practice = o as Practice;
            if (practice == null)
                return false; // shouldn't occur
            if (practice.Id.PracticeId == Int32.MaxValue)
                return false;
            if (_allowAll)
                return true;
            if (!string.IsNullOrEmpty(_name))
            {
                if (string.IsNullOrEmpty(practice.PracticeName))
                    return false;
                if (!practice.PracticeName.ToLowerInvariant().Contains(_name.ToLowerInvariant()))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Raises change notifications for every field together. UpdatePracticeDetails writes the
        /// backing fields directly and so bypasses the setters' own notifications.
        /// </summary>
        private void OnPracticeSet()
        {
            RaisePropertyChanged(() => Id);
            RaisePropertyChanged(() => Name);
            RaisePropertyChanged(() => Language);
            RaisePropertyChanged(() => Street);
            RaisePropertyChanged(() => Zip);
            RaisePropertyChanged(() => City);
            RaisePropertyChanged(() => Country);
            RaisePropertyChanged(() => Email);
            RaisePropertyChanged(() => IsPracticeDataEntered);
            RaisePropertyChanged(() => CurrentPractice);
            RaisePropertyChanged(() => CanExecuteUpdate);
            IsModifyActionsAvailable = _practiceController.CurrentPractice != null;
        }

        /// <summary>
        /// While true, the CurrentPractice setter ignores writes, so refreshing or repositioning
        /// the practice view cannot replace or clear the controller's selection.
        /// </summary>
        private bool _skipUpdate;
        /// <summary>
        /// Copies the given practice into the backing fields, or clears them for null. Writing the
        /// fields instead of the properties skips the Name setter, which would otherwise refresh
        /// the filter and recompute descriptions.
        /// </summary>
        private void UpdatePracticeDetails(Practice newPractice)
        {
            if (newPractice != null)
            {
                _id = newPractice.Id.PracticeId;
                _name = newPractice.PracticeName;
                _email = newPractice.EMail;
                // Language and Country objects are rebuilt from the stored short names; an empty
                // name leaves the field null.
                _language = string.IsNullOrEmpty(newPractice.PracticeLanguage) ? null : new Language(newPractice.PracticeLanguage);
                _country = string.IsNullOrEmpty(newPractice.PracticeAddress.Country) ? null : new Country(newPractice.PracticeAddress.Country);
                _city = newPractice.PracticeAddress.City;
                _zip = newPractice.PracticeAddress.Zip;
                _street = newPractice.PracticeAddress.Street;
                UpdateButtonDescription = ConfigBase.Translation.StringFormat("DentalDB.UI.Practices.Button.Update.Description", Name);
                // Both descriptions read CurrentPractice and IsDirtyState, so they must run after
                // all fields are loaded.
                UpdateAcceptButtonDescription();
                UpdateNewButtonDescription();
            }
            else
            {
                _id = null;
                _name = null;
                _email = null;
                _language = null;
                _country = null;
                _city = null;
                _zip = null;
                _street = null;
                UpdateButtonDescription = null;
                UpdateAcceptButtonDescription();
                UpdateNewButtonDescription();
            }
            OnPracticeSet();
        }

        /// <summary>
        /// Reads and writes go straight to the controller; the view model keeps no copy of the
        /// selection.
        /// </summary>
        public Practice CurrentPractice
        {
            get
            {
                return _practiceController.CurrentPractice;
            }
            set
            {
                if (_skipUpdate)
                    return;
                _practiceController.CurrentPractice = value;
                // Reloads the edit fields from the new selection, discarding any unsaved edits.
                UpdatePracticeDetails(value);
            }
        }

        #region Properties

        /// <summary>
        /// While a practice is selected this returns its stored id; the typed _id shows only when
        /// nothing is selected.
        /// </summary>
        public string Id
        {
            get
            {
                if (CurrentPractice != null)
                    return CurrentPractice.Id.PracticeId.ToString();
                if (!_id.HasValue)
                    return null;
                return _id.Value.ToString();
            }
            set
            {
                // Bad input throws and leaves _id unchanged. The length rule uses the raw text:
                // '0042' parses to 42 but is checked as four characters against the configured
                // minimum and maximum. '-5' parses but fails the positive check, and empty text
                // clears _id.
                var input = value;
                if (string.IsNullOrEmpty(input))
                {
                    _id = null;
                    return;
                }
                int id = 0;
                // Check for wrong input
                if (!int.TryParse(input, out id))
                    throw new Exception(ConfigBase.Translation["ErrorPracticeInvalidId"]);
                // IDs should be positive
                if (id < 1)
                    throw new Exception(ConfigBase.Translation["ErrorPositiveIdConstraint"]);
                // Check settings for length constraints
                if (input.Length > Config.ApplicationSettings.CustomerIdOptions.MaxLength ||
                        input.Length < Config.ApplicationSettings.CustomerIdOptions.MinLength)
                    throw new Exception(ConfigBase.Translation.StringFormat("ErrorCustomerIdConstraint",
                        Config.ApplicationSettings.CustomerIdOptions.MinLength,
                        Config.ApplicationSettings.CustomerIdOptions.MaxLength, ConfigBase.Translation["Yes"]));
                _id = id;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Name is both a field and the search text for the practice list, so every change
                // re-filters the list and recomputes the button texts that mention it.
                _name = value;
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => CanExecuteUpdate);
                RaisePropertyChanged(() => IsPracticeDataEntered);
                // Must run after _name is set, because PracticeFilter and IsDirtyState read the
                // new value.
                UpdateFilterIfNoSelection();
                UpdateAcceptButtonDescription();
                UpdateNewButtonDescription();
            }
        }

        public string Street
        {
            get
            {
                return _street;
            }
            set
            {
                _street = value;
                RaisePropertyChanged(() => Street);
                RaisePropertyChanged(() => CanExecuteUpdate);
                RaisePropertyChanged(() => IsPracticeDataEntered);
            }
        }

        public Country Country
        {
            get
            {
                return _country;
            }
            set
            {
                _country = value;
                RaisePropertyChanged(() => Country);
                RaisePropertyChanged(() => CanExecuteUpdate);
                RaisePropertyChanged(() => IsPracticeDataEntered);
            }
        }

        public Language Language
        {
            get
            {
                return _language;
            }
            set
            {
                _language = value;
                RaisePropertyChanged(() => Language);
                RaisePropertyChanged(() => CanExecuteUpdate);
                RaisePropertyChanged(() => IsPracticeDataEntered);
            }
        }

        public string Zip
        {
            get
            {
                return _zip;
            }
            set
            {
                _zip = value;
                RaisePropertyChanged(() => Zip);
                RaisePropertyChanged(() => CanExecuteUpdate);
                RaisePropertyChanged(() => IsPracticeDataEntered);
            }
        }

        public string City
        {
            get
            {
                return _city;
            }
            set
            {
                _city = value;
                RaisePropertyChanged(() => City);
                RaisePropertyChanged(() => CanExecuteUpdate);
                RaisePropertyChanged(() => IsPracticeDataEntered);
            }
        }

        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                // An empty value is stored only when email is not required. Any other value must
                // equal the configured keyword, ignoring case, or match emailRegex. Otherwise the
                // setter throws a translated message before anything is stored or notified.
                var input = value;
                if (string.IsNullOrEmpty(input) && !Config.ApplicationSettings.PracticeRequireEmail)
                {
                    // Email is allowed to be empty if config does not require it
                    _email = input;
                }
                else
                {

                    string acceptEmail = Config.ApplicationSettings.AcceptKeywordAsValidEmail;
                    bool acceptAll = !string.IsNullOrEmpty(acceptEmail) &&
                                     acceptEmail.Equals(input, StringComparison.InvariantCultureIgnoreCase);
                    if (!acceptAll && !Regex.IsMatch(input, emailRegex, RegexOptions.IgnoreCase))
                        throw new Exception(ConfigBase.Translation["InvalidMailInput"]);
                }
                _email = input;
                RaisePropertyChanged(() => Email);
                RaisePropertyChanged(() => CanExecuteUpdate);
                RaisePropertyChanged(() => IsPracticeDataEntered);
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

        /// <summary>
        /// Update needs all four: modify actions enabled, a selection, valid required fields and at
        /// least one changed field. Editing a field and then reverting it to its stored value
        /// disables Update again.
        /// </summary>
        public bool CanExecuteUpdate
        {
            get
            {
                return IsModifyActionsAvailable && CurrentPractice != null && IsPracticeDataEntered  && IsDirtyState;
            }
        }
        /// <summary>
        /// Recomputed on every read; the setters notify it so bound controls query
        /// RequiredFieldsFilled again.
        /// </summary>
        public bool IsPracticeDataEntered
        {
            get
            {
                return RequiredFieldsFilled();
            }
        }
        #endregion
        /// <summary>
        /// Re-filters the list after a name change while keeping the selection. With a selection
        /// whose fields are unchanged, all practices are shown; once the name differs, the typed
        /// name filters the list. The selected practice stays current in the view if it still
        /// passes the filter; otherwise the view has no current item, while the controller's
        /// selection is kept.
        /// </summary>
        private void UpdateFilterIfNoSelection()
        {
            // Set before Refresh, because refreshing and moving the current item can try to write
            // CurrentPractice.
            _skipUpdate = true;
            var oldPractice = CurrentPractice;
            // IsDirtyState compares against the controller's selection, which _skipUpdate holds
            // fixed throughout.
            _allowAll = CurrentPractice != null && !IsDirtyState;
            _practiceView.Refresh();
            if (oldPractice != null)
            {
                if (_practiceView.Contains(oldPractice))
                {
                    _practiceView.MoveCurrentTo(oldPractice);
                }
                else
                {
                    _practiceView.MoveCurrentToPosition(-1);
                }
            }
            _skipUpdate = false;
        }
        /// <summary>
        /// Shows every practice again after saving, adding or deleting. It uses the same selection
        /// guard as UpdateFilterIfNoSelection but does not reposition the current item.
        /// </summary>
        private void ResetFilter()
        {
            _skipUpdate = true;
            _allowAll = true;
            _practiceView.Refresh();

            _skipUpdate = false;
        }

        /// <summary>
        /// Clearing Name first re-filters the list while the old selection still exists; clearing
        /// CurrentPractice then empties the remaining fields.
        /// </summary>
        private void ClearNameFilter()
        {
            Name = null;
            CurrentPractice = null;
        }

        /// <summary>
        /// Asks for confirmation instead of acting directly. The recipient of this DialogMessage is
        /// expected to show it and pass the chosen button to DialogMessageCallback.
        /// </summary>
        private void ClearCustomerSettings()
        {
            var message = new DialogMessage(ConfigBase.Translation["DentalDB.UI.Practice.RemoveClientSpecificValues.Confirm"],
                    DialogMessageCallback)
                {
                    Button = MessageBoxButton.YesNo,
                    Caption = ConfigBase.Translation["DentalDB.UI.Practice.RemoveClientSpecificValues.Confirm.Title"]
                };

            // The type is passed as the messenger token, so only recipients registered with that
            // token receive the dialog.
            Messenger.Default.Send(message, typeof(PracticeViewModel));
        }

        /// <summary>
        /// Only a Yes answer removes the selected practice's client-specific defaults. Any
        /// exception becomes ClearPracticeSettingsFailed with its message. The done event is raised
        /// outside the try, so an exception from its handler is not reported as a failed clean-up.
        /// </summary>
        private void DialogMessageCallback(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                bool bResult = false;
                try
                {
                    DAOFactory.CustomWorkDefinitionDAO.RemoveClientSpecificDefaults(CurrentPractice);
                    bResult = true;
                }
                catch (Exception ex)
                {
                    OnClearPracticeSettingsFailed(ex.Message);
                }

                if (bResult)  
                    OnClearPracticeSettingsDone();
            }
        }

        /// <summary>
        /// Writes the edit fields into the selected practice object, asks the controller to save
        /// it, then shows the full list. The id never changes here because grabId is false.
        /// </summary>
        private void ExecuteUpdate()
        {
            var practice = CurrentPractice;
            UpdatePractice(practice, false);
            _practiceController.SaveCurrent();
            _allowAll = true;
            ResetFilter();
        }

        /// <summary>
        /// Builds a new practice from the edit fields, including a typed id, and hands it to the
        /// controller. An empty message means success. Any other text is passed to
        /// AddPracticeFailed, and the form keeps its input.
        /// </summary>
        private void ExecuteNew()
        {
            var practice = new Practice();
            UpdatePractice(practice, true);
            string message;
            _practiceController.AddPractice(practice, out message);
            if (string.IsNullOrEmpty(message))
            {
                // Reads whatever the controller now exposes as current and copies its name back
                // into Name, which also re-filters the list; OnPracticeSet then refreshes all
                // bindings.
                var practiceAdded = CurrentPractice;
                if (practiceAdded != null)
                {
                    Name = practiceAdded.PracticeName;
                }
                OnPracticeSet();
                // The typed id served this addition only; clearing it keeps the next new practice
                // from reusing it.
                _id = null;
                _allowAll = true;
                ResetFilter();
            }
            else
            {
                OnPracticeAddFailed(message);
            }
        }

        /// <summary>
        /// Copies the edit fields into the given practice. The typed id is used only when adding,
        /// and only when it differs from the selected practice's id. Missing address, language and
        /// country values are stored as empty strings, while Name and Email are copied as they are.
        /// </summary>
        private void UpdatePractice(Practice practice, bool grabId)
        {
            if (grabId)
            {
                if (_id.HasValue)
                {
                    if (CurrentPractice == null || CurrentPractice.PracticeId != _id.Value)
                    {
                        practice.PracticeId = _id.Value;
                    }
                }
            }
            practice.PracticeName = Name;
            practice.PracticeLanguage = Language == null ? "" : Language.ShortName;
            practice.PracticeAddress.Street = Street ?? "";
            practice.PracticeAddress.Zip = Zip ?? "";
            practice.PracticeAddress.City = City ?? "";
            practice.PracticeAddress.Country = Country == null ? "" : Country.ShortName;
            practice.EMail = Email;
        }

        /// <summary>
        /// Removes the selection from the controller if there is one. It then clears the fields
        /// through the CurrentPractice setter and shows every practice.
        /// </summary>
        private void ExecuteDelete()
        {
            var practice = CurrentPractice;
            if (practice != null)
            {
                _practiceController.RemovePractice(practice);
            }
            CurrentPractice = null;
            _allowAll = true;
            ResetFilter();
        }

        /// <summary>
        /// With no selection, first adds a practice built from the fields; if that fails,
        /// AddPracticeFailed is raised and the view stays open. Otherwise, or after a successful
        /// add, the controller propagates the practice and the view is asked to close.
        /// </summary>
        private void ExecuteAccept()
        {
            var practice = CurrentPractice;
            if (practice == null)
            {
                string message="";
                Practice newPractice = null;
                newPractice = new Practice();
                UpdatePractice(newPractice, true);
                _practiceController.AddPractice(newPractice, out message);
                if (!string.IsNullOrEmpty(message))
                {
                    OnPracticeAddFailed(message);
                    return;
                }
            }

            _practiceController.PropagatePractice();
            OnRequestCloseView();
        }

        /// <summary>
        /// Accept needs valid required fields and either no selection, so a new practice will be
        /// added, or an unchanged selection. For example, editing the city of a selected practice
        /// disables Accept until the change is saved with Update or reverted.
        /// </summary>
        private bool CanExecuteAccept()
        {
            return IsPracticeDataEntered && (CurrentPractice == null || !IsDirtyState);
        }

        /// <summary>
        /// Takes the same close path as Accept for an unchanged selection, but does nothing when no
        /// practice is selected or its fields were edited.
        /// </summary>
        private void ExecuteLoadClick()
        {
            if (CurrentPractice != null && !IsDirtyState)
            {
                _practiceController.PropagatePractice();
                OnRequestCloseView();
            }
        }

        /// <summary>
        /// With no selection and a typed name, Accept will create a practice, so its text says so;
        /// every other case uses the default text.
        /// </summary>
        private void UpdateAcceptButtonDescription()
        {
            if(CurrentPractice == null && !string.IsNullOrEmpty(Name))
            {
                AcceptButtonDescription = ConfigBase.Translation["DentalDB.UI.Practices.Button.Accept.Description.New"];
                return;
            }
            AcceptButtonDescription = ConfigBase.Translation["DentalDB.UI.Practices.Button.Accept.Description"];
        }

        /// <summary>
        /// Chooses one of three texts. With an edited selection, New adds the changed data as
        /// another practice; with an unchanged selection it duplicates it; without a selection it
        /// creates one. Each text includes the current name.
        /// </summary>
        private void UpdateNewButtonDescription()
        {
            if (CurrentPractice != null)
            {
                if (IsDirtyState)
                {
                    NewButtonDescription = ConfigBase.Translation.StringFormat("DentalDB.UI.Practices.Button.New_Add.Description", Name);
                }
                else
                {
                    NewButtonDescription = ConfigBase.Translation.StringFormat("DentalDB.UI.Practices.Button.New_Duplicate.Description", Name);
                }
            }
            else
            {
                NewButtonDescription = ConfigBase.Translation.StringFormat("DentalDB.UI.Practices.Button.New.Description", Name);
            }
        }

        private void OnRequestCloseView()
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null invocation. The raise helpers below use the same
            // pattern.
            var handler = RequestCloseView;
            if (handler != null) handler();
        }

        private void OnClearPracticeSettingsDone()
        {
            var handler = ClearPracticeSettingsDone;
            if (handler != null) handler();
        }

        private void OnPracticeAddFailed(string message)
        {
            var handler = AddPracticeFailed;
            if (handler != null) handler(message);
        }

        private void OnClearPracticeSettingsFailed(string message)
        {
            var handler = ClearPracticeSettingsFailed;
            if (handler != null) handler(message);
        }
        /// <summary>
        /// Normal order sorts countries by FullName ascending. Custom order uses country.sort from
        /// the configuration directory; if that file is missing, no sort is applied.
        /// </summary>
        private void SortCountryView()
        {
            var lView = _countriesView as ListCollectionView;
            if (lView != null)
            {
                switch(Config.ApplicationSettings.CountryLanguageSortOrder)
                {
                    case CountryLanguageSortOrder.Normal:
                        lView.SortDescriptions.Add(new SortDescription("FullName", ListSortDirection.Ascending));
                        break;
                    case CountryLanguageSortOrder.CustomOrder:
                        var confFile = Config.ApplicationSettings.ConfigDir + @"\country.sort";
                        if (File.Exists(confFile))
                        {
                            lView.CustomSort = new CountryCustomSort(confFile);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Only custom grouping does anything. Countries are grouped by ShortName, and a converter
        /// built from country.sort maps each short name to a group name. Existing groups are
        /// cleared first so they are not doubled.
        /// </summary>
        private void GroupCountryView()
        {
            var lView = _countriesView as ListCollectionView;
            if (lView != null)
            {
                switch(Config.ApplicationSettings.CountryLanguageGroupOrder)
                {
                    case CountryLanguageGroupOrder.CustomOrder:
                        var confFile = Config.ApplicationSettings.ConfigDir + @"\country.sort";
                        if (File.Exists(confFile))
                        {
                            lView.GroupDescriptions.Clear();
                            lView.GroupDescriptions.Add(new PropertyGroupDescription("ShortName", new DentalDB.DentalObjects.Converters.CountryLanguageToGroupNameConverter(confFile)));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Mirrors SortCountryView for languages, using language.sort, and clears any existing sort
        /// descriptions before adding the FullName sort.
        /// </summary>
        private void SortLanguageView()
        {
            var lView = _languagesView as ListCollectionView;
            if (lView != null)
            {
                switch (Config.ApplicationSettings.CountryLanguageSortOrder)
                {
                    case CountryLanguageSortOrder.Normal:
                        lView.SortDescriptions.Clear();
                        lView.SortDescriptions.Add(new SortDescription("FullName", ListSortDirection.Ascending));
                        break;
                    case CountryLanguageSortOrder.CustomOrder:
                        var confFile = Config.ApplicationSettings.ConfigDir + @"\language.sort";
                        if (File.Exists(confFile))
                        {
                            lView.CustomSort = new LanguageCustomSort(confFile);
                        }
                        break;
                        
                }
            }
        }

        /// <summary>
        /// Mirrors GroupCountryView for languages, grouping by ShortName through a converter built
        /// from language.sort.
        /// </summary>
        private void GroupLanguageView()
        {
            var lView = _languagesView as ListCollectionView;
            if (lView != null)
            {
                switch (Config.ApplicationSettings.CountryLanguageGroupOrder)
                {
                    case CountryLanguageGroupOrder.CustomOrder:
                        var confFile = Config.ApplicationSettings.ConfigDir + @"\language.sort";
                        if (File.Exists(confFile))
                        {
                            lView.GroupDescriptions.Clear();
                            lView.GroupDescriptions.Add(new PropertyGroupDescription("ShortName", new DentalDB.DentalObjects.Converters.CountryLanguageToGroupNameConverter(confFile)));
                        }
                        break;

                }
            }
        }
    }
}
