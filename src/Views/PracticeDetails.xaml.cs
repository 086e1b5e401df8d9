/*
 * A user control for entering and editing one practice held by a shared PracticeController.
 * Assigning Controller subscribes to its notifications. A change of CurrentPractice locks or
 * unlocks the id and name boxes or clears the form, and an empty list clears the form for a fresh
 * entry. Save validates the boxes first. A new practice is built from them and handed to
 * AddPractice, while an existing one is written back through its bindings and SaveCurrent. Both
 * paths raise SaveButtonClicked. On load, the country and language lists are sorted and grouped as
 * the configuration says.
 */
using DentalDB.DataAccess.Model;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Controllers;
using DentalDB.DentalObjects.Converters;
using DentalDB.DentalObjects.Utils.Comparer;
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DentalConfig;

namespace DentalDB.Views
{
    /// <summary>
    /// Interaction logic for PracticeDetails.xaml
    /// </summary>
    public partial class PracticeDetails : UserControl, AbstractView
    {
        private PracticeController _controller;

        private static readonly string emailRegex = "^[\\w!#$%&'*+/=?`{|}~^.-]+@[A-Z0-9.-]+$";

        public delegate void SaveButtonClickedHandler();
        /// <summary>
        /// Raised only after a successful add or save, never when validation or AddPractice fails.
        /// </summary>
        public event SaveButtonClickedHandler SaveButtonClicked;
        protected void OnSaveButtonClicked()
        {
            if (SaveButtonClicked != null)
                SaveButtonClicked();
        }

        public PracticeController Controller
        {
            get
            {
                return _controller;
            }
            set
            {
                // The previous controller's handlers are detached first, so a replaced controller
                // stops driving this view. Assigning the same controller twice does not double the
                // handlers.
                if (_controller != null)
                {
                    _controller.PropertyChanged -= this._controller_PropertyChanged;
                    _controller.NotifyEmptyListEvent -= this._controller_NotifyEmptyListEvent;
                }
                _controller = value;
                _controller.PropertyChanged += this._controller_PropertyChanged;
                _controller.NotifyEmptyListEvent += this._controller_NotifyEmptyListEvent;
            }
        }
        /// <summary>
        /// An empty practice list is handled like pressing New, which clears the form for a fresh
        /// entry.
        /// </summary>
        private void _controller_NotifyEmptyListEvent()
        {


            this.bNewEntry_Click(null, null);


        }
        private void _controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // Only CurrentPractice changes matter here; a null practice empties the form.
            if (e.PropertyName == "CurrentPractice")
            {
                Practice practice = Controller.CurrentPractice;
                if (practice == null)
                {
                    this.CleanData();
                    return;
                }
                // A non-zero id marks a stored practice, so its id is locked. Id 0 lets the user
                // type one.
                if (practice.PracticeId != 0)
                {
                    tBPracticeId.IsEnabled = false;
                }
                else
                {
                    tBPracticeId.IsEnabled = true;
                }

                // The name stays editable while the practice has no allowed imported ids or no
                // name yet. A named practice with imported ids keeps its name locked.
                tBPracticeName.IsEnabled =
                        practice.AllowedImportedIds == null
                        || practice.AllowedImportedIds.Count == 0
                        || string.IsNullOrWhiteSpace(practice.PracticeName);
            }
        }

        /// <summary>
        /// The setter throws ArgumentException for any value that IsPracticeIdValid rejects, such
        /// as letters or a length outside the configured range.
        /// </summary>
        public string PracticeId
        {
            get
            {
                return tBPracticeId.Text;
            }
            set
            {
                // The check reads the text box, so the new id is put in first and the old one
                // restored when it fails.
                string oldId = tBPracticeId.Text;
                tBPracticeId.Text = value;
                if (!IsPracticeIdValid())
                {
                    tBPracticeId.Text = oldId;
                    throw new ArgumentException("Practice id is not valid");
                }
            }
        }

        public bool NewEntryButtonVisible
        {
            get
            {
                return bNewEntry.Visibility == Visibility.Visible;
            }
            set
            {
                bNewEntry.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public PracticeDetails()
        {
            try
            {


                InitializeComponent();


            }
            catch (System.Exception)
            {
                // A control left half built fails later far from the cause, so the error goes on.
                throw;
            }
        }


        /// <summary>
        /// Returns whether the view may close. Only a new entry that would pass validation triggers
        /// the prompt. An invalid new entry, or an edited existing practice, closes without asking.
        /// </summary>
        public bool TryClose()
        {
            bool unsavedNewEntry = IsNewPracticeEntry && IsValidData();
            if (unsavedNewEntry)
            {
                // The result index follows the button order: 0 saves and 1 discards. Any other
                // value keeps the view open.
                int res = MultiMessageBox.Show("UnsavedClientData", new string[] { "UnsavedClientData.SaveChanges", "UnsavedClientData.DiscardChanges", "UnsavedClientData.Cancel" });

                switch (res)
                {
                    case 0: //save
                        this.bSave_Click(null, null);
                        // A refused save (message shown) leaves the entry new and the view open.
                        return !IsNewPracticeEntry;
                    case 1: //discard
                        return true;
                    default:
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validation comes first. On failure, the message lists only the rules that failed.
        /// </summary>
        private void bSave_Click(object sender, RoutedEventArgs e)
        {
            if (IsValidData())
            {
                if (IsNewPracticeEntry)
                {
                    Practice p = new Practice();
                    // An empty id box leaves PracticeId unset on the new object.
                    if (tBPracticeId.Text.Length > 0)
                    {
                        // IsValidData has already ensured digits only that fit an int, also when
                        // MaxLength allows ten or more digits.
                        p.PracticeId = int.Parse(tBPracticeId.Text);
                    }
                    // Text values are trimmed. A combo box with no selection stores an empty
                    // string.
                    p.PracticeName = tBPracticeName.Text != null ? tBPracticeName.Text.Trim() : tBPracticeName.Text;
                    p.PracticeLanguage = cbLanguage.SelectedValue == null ? "" : cbLanguage.SelectedValue.ToString();
                    p.PracticeAddress.Street = tBStreet.Text != null ? tBStreet.Text.Trim() : tBStreet.Text;
                    p.PracticeAddress.Zip = tBZip.Text != null ? tBZip.Text.Trim() : tBZip.Text;
                    p.PracticeAddress.City = tBCity.Text != null ? tBCity.Text.Trim() : tBCity.Text;
                    p.PracticeAddress.Country = cbCountry.SelectedValue == null ? "" : cbCountry.SelectedValue.ToString();
                    p.EMail = tBEmail.Text != null ? tBEmail.Text.Trim() : tBEmail.Text;


                    string Error = string.Empty;

                    // AddPractice reports failure through Error. Non-empty text is shown, and the
                    // method returns before the event, so the entry stays new.
                    this.Controller.AddPractice(p, out Error);
                    if (Error != string.Empty)
                    {
                        SolverenMessageBox.Show(Error);
                        return;
                    }

                    // After a successful add, the id can no longer be changed in this form.
                    tBPracticeId.IsEnabled = false;
                }
                else
                {
                    // Each binding is pushed explicitly, so the current box contents reach
                    // CurrentPractice before SaveCurrent stores it. The id box is not among them,
                    // because an existing id is locked.
                    tBPracticeName.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    cbLanguage.GetBindingExpression(Selector.SelectedValueProperty).UpdateSource();
                    tBStreet.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    tBCity.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    tBZip.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    cbCountry.GetBindingExpression(Selector.SelectedValueProperty).UpdateSource();
                    tBEmail.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    Controller.SaveCurrent();
                }

                       
                this.OnSaveButtonClicked();
            }
            else
            {
                // Each message variable starts as its key, so the key itself is shown if
                // TryTranslate leaves it unchanged.
                string practiceConstraintMsg = "ErrorCustomerConstraint";
                ConfigBase.Translation.TryTranslate("ErrorCustomerConstraint", ref practiceConstraintMsg);
                
                string customerIdConstraintMsg = "ErrorCustomerIdConstraint";
                ConfigBase.Translation.TryTranslate("ErrorCustomerIdConstraint", ref customerIdConstraintMsg);

                StringBuilder sb = new StringBuilder();

                if (!IsPracticeIdValid())
                {
                    try
                    {
                        string yesWord = "Yes";
                        ConfigBase.Translation.TryTranslate("Yes", ref yesWord);
                        // The template takes min length, max length and the word for yes. A
                        // malformed template is swallowed, and the unformatted text is shown.
                        customerIdConstraintMsg = string.Format(customerIdConstraintMsg, Config.ApplicationSettings.CustomerIdOptions.MinLength, Config.ApplicationSettings.CustomerIdOptions.MaxLength, yesWord);
                    }
                    catch { }

                    sb.AppendLine(customerIdConstraintMsg);
                }

                // Lists the required field names. E-mail is listed only when the configuration
                // requires it.
                if (!RequiredFieldsFilled())
                {
                    sb.AppendLine(practiceConstraintMsg);
                    sb.AppendLine(ConfigBase.Translation["DentalDB.UI.Practice.PracticeName"]);
                    if (Config.ApplicationSettings.PracticeRequireEmail)
                    {
                        sb.AppendLine(ConfigBase.Translation["DentalDB.UI.Practice.PracticeEMail"]);
                    }
                }
                SolverenMessageBox.Show(sb.ToString());
            }
        }

        /// <summary>
        /// New means there is no current practice, or the current one has id 0.
        /// </summary>
        private bool IsNewPracticeEntry
        {
            get
            {
                return Controller.CurrentPractice == null || Controller.CurrentPractice.PracticeId == 0;
            }
        }
        private bool IsValidData()
        {
            return RequiredFieldsFilled() && IsPracticeIdValid();
        }

        /// <summary>
        /// The name must be non-empty, and surrounding spaces count as content. When e-mail is
        /// required, it must be non-empty and either equal the configured keyword, ignoring case,
        /// or match emailRegex. With keyword "none", typing "NONE" passes.
        /// </summary>
        private bool RequiredFieldsFilled()
        {
            bool valid = true;
            valid &= tBPracticeName.Text.Length > 0;
            if (Config.ApplicationSettings.PracticeRequireEmail)
            {
                string filterOutString = Config.ApplicationSettings.AcceptKeywordAsValidEmail;
                // An empty keyword setting switches the keyword exception off.
                bool filterOutIsUsed = !string.IsNullOrEmpty(filterOutString)
                    && filterOutString.Equals(tBEmail.Text, StringComparison.InvariantCultureIgnoreCase);
                valid &= tBEmail.Text.Length > 0 && (filterOutIsUsed || Regex.IsMatch(tBEmail.Text, emailRegex, RegexOptions.IgnoreCase));
            }
            return valid;
        }

        /// <summary>
        /// An empty id is valid. Otherwise the id must be all digits, parse as an int, and have a
        /// length from MinLength to MaxLength. With 3 and 10: "12" is too short, "0123" passes,
        /// "12a" fails, and "9999999999" fails because it exceeds 2147483647.
        /// </summary>
        private bool IsPracticeIdValid()
        {
            int id;
            // TryParse runs only on non-empty digit strings, so bSave_Click's int.Parse never sees
            // a value beyond int range.
            bool withinRegex = Regex.IsMatch(tBPracticeId.Text, @"^[0-9]*$")
                && (tBPracticeId.Text.Length == 0 || int.TryParse(tBPracticeId.Text, out id));
            bool validLenght = true;

            if (tBPracticeId.Text.Length > 0)
            {
                if (tBPracticeId.Text.Length > Config.ApplicationSettings.CustomerIdOptions.MaxLength ||
                    tBPracticeId.Text.Length < Config.ApplicationSettings.CustomerIdOptions.MinLength)
                {
                    validLenght = false;
                }
            }

            if (withinRegex)
            {
                return validLenght;
            }
            else
            {
                return false;
            }

        }

        private void bNewEntry_Click(object sender, RoutedEventArgs e)
        {
            // With no controller there is nothing to reset.
            if (Controller == null)
                return;

			// Dropping the current practice makes the next save count as a new entry. Pending
			// rendering is then processed before the boxes are emptied.
			Controller.CurrentPractice = null;
            VisualTreeConfigurator.DoWPFRedrawEvents();
            CleanData();
		}

        /// <summary>
        /// Empties every box and removes both combo selections, which bSave_Click would store as
        /// empty strings. The id box is re-enabled for a new entry.
        /// </summary>
        private void CleanData()
        {
            tBPracticeId.Text = "";
            tBPracticeName.Text = "";
            tBCity.Text = "";
            tBZip.Text = "";
            tBStreet.Text = "";
            tBEmail.Text = "";
            cbCountry.SelectedIndex = -1;
            cbLanguage.SelectedIndex = -1;
            tBPracticeId.IsEnabled = true;
        }

        #region AbstractView Members

        /// <summary>
        /// Member required by AbstractView; it only shows a fixed message.
        /// </summary>
        public void ModelPropertyChange(object o, PropertyChangedEventArgs evt)
        {
            SolverenMessageBox.Show("PracticeDetails.ModelPropertyChange");
        }

        #endregion
        /// <summary>
        /// Without a controller or current practice, the form starts as a new entry. Sorting is set
        /// up before grouping.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Controller == null || Controller.CurrentPractice == null)
            {
                this.bNewEntry_Click(null, null);
            }

            this.SortLanguageView();
            this.SortCountryView();

            this.GroupCountryView();
            this.GroupLanguageView();
        }



        /// <summary>
        /// Normal sorts by FullName ascending. CustomOrder uses language.sort from the config
        /// directory and keeps the current order when that file is missing. A view that is not a
        /// ListCollectionView is left untouched.
        /// </summary>
        private void SortLanguageView()
        {
            ListCollectionView lview = CollectionViewSource.GetDefaultView(cbLanguage.ItemsSource) as ListCollectionView;
            if (lview != null)
            {
                switch (Config.ApplicationSettings.CountryLanguageSortOrder)
                {
                    case CountryLanguageSortOrder.Normal:
                        lview.SortDescriptions.Clear();
                        lview.SortDescriptions.Add(new SortDescription("FullName", ListSortDirection.Ascending));
                        break;
                    case CountryLanguageSortOrder.CustomOrder:
                        string fileURL = Config.ApplicationSettings.ConfigDir + "\\language.sort";
                        if (File.Exists(fileURL))
                        {
                            // In WPF, setting CustomSort on a ListCollectionView clears its
                            // SortDescriptions, so the custom comparer alone decides the order.
                            lview.CustomSort = new LanguageCustomSort(fileURL);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Follows the same rules as SortLanguageView, using country.sort.
        /// </summary>
        private void SortCountryView()
        {
            ListCollectionView lview = CollectionViewSource.GetDefaultView(cbCountry.ItemsSource) as ListCollectionView;
            if (lview != null)
            {
                switch (Config.ApplicationSettings.CountryLanguageSortOrder)
                {
                    case CountryLanguageSortOrder.Normal:
                        lview.SortDescriptions.Add(new SortDescription("FullName", ListSortDirection.Ascending));
                        break;
                    case CountryLanguageSortOrder.CustomOrder:
                        string fileURL = Config.ApplicationSettings.ConfigDir + "\\country.sort";
                        if (File.Exists(fileURL))
                        {
                            lview.CustomSort = new CountryCustomSort(fileURL);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Groups only under CustomOrder, and only when country.sort exists. The group name is
        /// derived from ShortName by a converter that reads that file.
        /// </summary>
        private void GroupCountryView()
        {
            ListCollectionView lview = CollectionViewSource.GetDefaultView(cbCountry.ItemsSource) as ListCollectionView;
            if (lview != null)
            {
                switch (Config.ApplicationSettings.CountryLanguageGroupOrder)
                {
                    case CountryLanguageGroupOrder.CustomOrder:
                        string fileURL = Config.ApplicationSettings.ConfigDir + "\\country.sort";
                        if (File.Exists(fileURL))
                        {
                            lview.GroupDescriptions.Clear(); //for grouped lists, order ist important, if we need that one first
                            lview.GroupDescriptions.Add(new PropertyGroupDescription("ShortName", new CountryLanguageToGroupNameConverter(fileURL)));
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// The language counterpart of GroupCountryView, reading language.sort.
        /// </summary>
        private void GroupLanguageView()
        {
            ListCollectionView lview = CollectionViewSource.GetDefaultView(cbLanguage.ItemsSource) as ListCollectionView;
            if (lview != null)
            {
                switch (Config.ApplicationSettings.CountryLanguageGroupOrder)
                {
                    case CountryLanguageGroupOrder.CustomOrder:
                        string fileURL = Config.ApplicationSettings.ConfigDir + "\\language.sort";
                        if (File.Exists(fileURL))
                        {
                            lview.GroupDescriptions.Clear(); //for grouped lists, order ist important, if we need that one first

                            lview.GroupDescriptions.Add(new PropertyGroupDescription("ShortName", new CountryLanguageToGroupNameConverter(fileURL)));

                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
