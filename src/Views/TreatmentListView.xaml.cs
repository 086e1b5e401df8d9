/*
 * Shows every stored treatment in a WPF list and lets the user filter, load, hide, restore, purge
 * and open them. LoadData reads the rows through NHibernate into one observable collection that
 * the list is bound to. FilterCallback then narrows the list's default collection view using the
 * search text, checkboxes and radio buttons. The command handlers each open a session, change the
 * database and the in-memory rows together, then close the session and refresh the unread count.
 * Loading a row hands the full Treatment to the Controller, whose current treatment is also used
 * to mark the loaded row. The static ColumnSortInfoLocals carries the sort order over to the next
 * instance of the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Markup;
using System.Diagnostics;

using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;
using NHibernate.Type;

using ListViewLayout = Itenso.Windows.Controls.ListViewLayout;

using DentalConfig;
using DentalConfig.Utils;
using DentalDB.Controllers;
using DentalDB.DataAccess;
using DentalDB.DataAccess.DAO;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DentalObjects;
using DentalDB.Utils;
using DentalGUIHelper;

namespace DentalDB.Views {

    public partial class TreatmentListView : UserControl, INotifyPropertyChanged, IDentalToolWindowConfirmOrRequestClosing {



        /// <summary>
        /// Assigned from outside after construction; LoadData has usually filled the list by then.
        /// </summary>
        private TreatmentController _Controller;
        public TreatmentController Controller {
            get {
                return _Controller;
            }
            set {
                _Controller = value;
                // MarkLoadedTreatment returns early while either the Controller or the list is
                // missing. Because both this setter and LoadData call it, whichever of the two
                // arrives last does the marking.
                MarkLoadedTreatment();
            }
        }

        /// <summary>
        /// The same collection instance is kept for the life of the view; the private setter copies
        /// items into it, so anything bound to TreatmentDescriptionList never has to rebind.
        /// </summary>
        private ObservableCollectionEx<TreatmentDescription> _treatmentDescriptionList = new ObservableCollectionEx<TreatmentDescription>();
        public ObservableCollection<TreatmentDescription> TreatmentDescriptionList {
            get {
                return _treatmentDescriptionList;
            }
            private set {
                // Set the internal property that is mapped to the list box here
                _treatmentDescriptionList.Clear();
                // A null value leaves the list empty after the Clear above. Items are added one at
                // a time in the given order, so callers must pass an already sorted sequence.
                if (value != null) {
                    foreach (TreatmentDescription tdesc in value) {
                        _treatmentDescriptionList.Add(tdesc);
                    }
                }
            }
        }

        private void RowMouseOver(object o, RoutedEventArgs e) {

        }

        /// <summary>
        /// Created in UserControl_Loaded and refreshed after every width change, so column width
        /// updates depend on Loaded having run.
        /// </summary>
        private ListViewLayout.ListViewLayoutManager _listViewLayoutManager;

        /// <summary>
        /// Stays Auto until UserControl_Loaded adds up the measured column widths.
        /// </summary>
        private GridLength _ButtonPanelWidth = GridLength.Auto;

        public TreatmentListView() {
           
            InitializeComponent();
            // In the designer there is no database, so loading and the command wiring are skipped
            // there.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) {
                lvLocalTreatments.AddHandler(MouseEnterEvent, new RoutedEventHandler(RowMouseOver));
                // With the control as its own DataContext, bindings in the markup resolve against
                // its properties, such as ButtonPanelWidth and IsContextMenuVisible.
                this.DataContext = this;

                // Add the command bindings programmatically
                this.CommandBindings.Clear();
                // Each binding pairs an Execute handler with a CanExecute handler. The CanExecute
                // handlers decide from the command parameter whether menu items and buttons are
                // enabled.
                this.CommandBindings.Add(new CommandBinding(Commands.RestoreTreatment, ExecuteRestoreTreatment, CanExecuteRestoreTreatment));
                this.CommandBindings.Add(new CommandBinding(Commands.HideTreatment, ExecuteHideTreatment, CanExecuteHideTreatment));
                this.CommandBindings.Add(new CommandBinding(Commands.DeleteTreatment, ExecuteDeleteTreatment, CanExecuteDeleteTreatment));
                this.CommandBindings.Add(new CommandBinding(Commands.OpenInExplorerTreatment, ExecuteOpenInExplorer, CanExecuteOpenInExplorer));
                // Runs in the constructor, so rows exist before Loaded applies sorting and
                // filtering.
                LoadData();
            }

            // The import area is shown when at least one of the six import settings is on.
            var importEnabled = Config.ApplicationSettings.AllowImport || Config.ApplicationSettings.ScanImport01Enabled || Config.ApplicationSettings.ScanImport02Enabled || Config.ApplicationSettings.ScanImport03Enabled || Config.ApplicationSettings.ScanImport04Enabled || Config.ApplicationSettings.IsAadvaIOSImportEnabled;
            // With every import setting off, the whole container collapses and no button is
            // touched.
            if (!importEnabled) {
                importContainer.Visibility = System.Windows.Visibility.Collapsed;
            }
            else {

                // Removing a button, rather than hiding it, takes it out of the panel's layout, so
                // the remaining buttons close up. Each setting controls exactly one button.
                if (!Config.ApplicationSettings.AllowImport) {
                    importButtonContainer.Children.Remove(buttonImport);
                }
                if (!Config.ApplicationSettings.ScanImport01Enabled) {
                    importButtonContainer.Children.Remove(buttonITeroImport);
                }
                if (!Config.ApplicationSettings.ScanImport02Enabled) {
                    importButtonContainer.Children.Remove(buttonThreeMImport);
                }
                if (!Config.ApplicationSettings.ScanImport03Enabled) {
                    importButtonContainer.Children.Remove(buttonTriosImport);
                }
                if (!Config.ApplicationSettings.ScanImport04Enabled) {
                    importButtonContainer.Children.Remove(buttonE4DImport);
                }
                if (!Config.ApplicationSettings.IsAadvaIOSImportEnabled) {
                    importButtonContainer.Children.Remove(buttonAadva);
                }
            }

            // The walk is deferred to Loaded because the full visual tree only exists once the
            // control is loaded. It runs again each time the control is loaded.
            this.Loaded += delegate {
                DentalConfig.VisualTreeConfigurator.Walk(this);
            };
        }

        /// <summary>
        /// Fills the list from two queries. The first returns treatments that have a technician and
        /// the second returns those with none; together they cover every treatment.
        /// </summary>
        private void LoadData() {

            try {
                ISession session = HibernateUtil.Instance.GetSession();
                ITransaction tx = session.BeginTransaction();
                // Paths such as t.Technician.FirstName in an HQL select are implicit inner joins,
                // so a treatment whose Technician is null never appears in this result. That is
                // why the criteria query below exists.
                IQuery hqlQuery = session.CreateQuery("select new TreatmentDescription( " +
                            " t.RecordId, t.Date, t.TrayNo," +
                            " t.Practice.Laboratory.LaboratoryId, t.Practice.Laboratory.LaboratoryName," +
                            " t.Practice.PracticeId, t.Practice.PracticeName, t.Practice.PracticeAddress.Country, " +
                            " t.Patient.PatientId, t.Patient.FirstName,t.Patient.LastName, " +
                            " t.Technician.TechnicianId, " +
                            " t.Technician.FirstName, t.Technician.LastName, " +
                            " t.Notes, t.Moonlighting, t.Flags, t.ImportedFromPath, t.ProjectGUID, t.DentalshareStatus) " +
                            " from Treatment t " +
                            " order by t.Date desc, t.TrayNo desc");

                // Turned into a List<TreatmentDescription> so that the second result can be
                // appended with AddRange.
                var treatmentDescriptionResult = hqlQuery.List<TreatmentDescription>().ToList();

                //including imported entries with missing technician(techician is null)
                ICriteria treatmentsWithoutTechnicianQuery = session.CreateCriteria(typeof(Treatment))
                            .CreateAlias("Practice", "Practice")
                            .CreateAlias("Practice.Laboratory", "Laboratory")
                            .CreateAlias("Patient", "Patient")
                            .SetProjection(
                                Projections.ProjectionList()
                                    .Add(Projections.Property("RecordId"), "RecordId")
                                    .Add(Projections.Property("Date"), "Date")
                                    .Add(Projections.Property("TrayNo"), "TrayNo")

                                    .Add(Projections.Property("Laboratory.LaboratoryId"), "LaboratoryId")
                                    .Add(Projections.Property("Laboratory.LaboratoryName"), "LaboratoryName")

                                    .Add(Projections.Property("Practice.PracticeId"), "ClientId")
                                    .Add(Projections.Property("Practice.PracticeName"), "ClientName")
                                    .Add(Projections.Property("Practice.PracticeAddress.Country"), "Country")

                                    .Add(Projections.Property("Patient.PatientId"), "PatientId")
                                    .Add(Projections.Property("Patient.FirstName"), "PatientFirstName")
                                    .Add(Projections.Property("Patient.LastName"), "PatientLastName")
                                    .Add(Projections.Property("Patient.DateOfBirth"), "PatientDayOfBirth")

                                    .Add(Projections.Property("Notes"), "Notes")
                                    .Add(Projections.Property("Moonlighting"), "Moonlighting")
                                    .Add(Projections.Property("Flags"), "Flags")
                                    .Add(Projections.Property("ImportedFromPath"), "ImportedFromPath")
                                    .Add(Projections.Property("ProjectGUID"), "ProjectGUID")
                                    .Add(Projections.Property("DentalshareStatus"), "DentalshareStatus"))

                            .Add(Restrictions.IsNull("Technician"))
                            .SetResultTransformer(Transformers.AliasToBean(typeof(TreatmentDescription)));


            // The criteria query selects only rows with a null Technician. Each projection alias
            // matches a TreatmentDescription property name so that AliasToBean can fill it, and
            // the technician fields keep their defaults. This query also reads the patient's date
            // of birth, which the HQL constructor does not take.
            treatmentDescriptionResult.AddRange(treatmentsWithoutTechnicianQuery.List<TreatmentDescription>());

            // Each query comes back sorted, but appending the second breaks the overall order. For
            // example, a technician-less row dated today would otherwise sit after last month's
            // rows, so the merged list is sorted again by date, then tray number, both descending.
            TreatmentDescriptionList = new ObservableCollection<TreatmentDescription>(treatmentDescriptionResult.OrderByDescending(td=>td.Date).ThenByDescending(td=>td.TrayNo));
                // The transaction only wraps reads, and committing it ends it before the session
                // is closed.
                tx.Commit();
                MarkLoadedTreatment();
            }
            catch (Exception ex) {
                // On failure the message is shown and the list keeps whatever it held before,
                // which is empty on the first load.
                SolverenMessageBox.Show(ex.Message);
            }
            finally {
                // The session is closed on every path, including after an exception.
                DentalDB.DataAccess.HibernateUtil.Instance.CloseSession();
            }
            // Logged after the finally block, so it also runs after a failed load and reports the
            // count the list holds at that point.
            ErrorReporting.AddSessionEvent(String.Format("Load-Treatment opened with {0} jobs", this.TreatmentDescriptionList.Count));

        }

        /// <summary>
        /// Marks the row of the controller's current treatment by matching ProjectGUID rather than
        /// RecordId. Only the first match is marked, and no other row has its IsLoaded flag cleared
        /// here.
        /// </summary>
        private void MarkLoadedTreatment() {
            if (Controller == null || TreatmentDescriptionList == null) return;

            Treatment currTreatment;
            // A current treatment without a ProjectGUID cannot be matched, so nothing is marked.
            if ((currTreatment = Controller.CurrentTreatment) == null || !currTreatment.ProjectGUID.HasValue) return;

            var tDescription = TreatmentDescriptionList.FirstOrDefault(x => x.ProjectGUID == currTreatment.ProjectGUID);
            if (tDescription != null) tDescription.IsLoaded = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;
            // Hooks Unloaded so the column sort in use is saved into the static
            // ColumnSortInfoLocals when the view goes away.
            this.Unloaded += new RoutedEventHandler(TreatmentListView_Unloaded);
            this.filterText.Focus();
            // On the first view in the process no sort has been saved, so the default column is
            // used. Later instances restore the column and direction that the previous view used.
            if (ColumnSortInfoLocals == null) {
                this.lvLocalTreatments.SortByDefaultColumn();
            } else {
                Sort(this.lvLocalTreatments, ColumnSortInfoLocals.ColumnId, ColumnSortInfoLocals.SortDirection);
            }
            // Subscribed only at load time, so the context-menu flags begin following the
            // selection from here on.
            this.lvLocalTreatments.SelectionChanged += new SelectionChangedEventHandler(lvLocalTreatments_SelectionChanged);
            // Installs the filter predicate if any filter is active and sets the unread count
            // label for the first time.
            filterText_TextChanged(null, null);
            lvLocalTreatments_SelectionChanged(null, null);
            // Checking these buttons raises their Checked events. The handlers compare the sender
            // with these exact buttons and reset both filters to All.
            rbShowAllProjects.IsChecked = true;
            rbShowAnyTimeProjects.IsChecked = true;

            // Initialize the ListViewLayoutManager
            _listViewLayoutManager = new ListViewLayout.ListViewLayoutManager(this.lvLocalTreatments);
            
            // Define how it should be handled on resize
            ListViewLayout.FixedColumn.ApplyWidth(this.colSource, 25);
            // The source column is fixed at 25 and the date column at 250, so resizing never
            // changes them.
            ListViewLayout.FixedColumn.ApplyWidth(this.colDateTime, 250);
            // In clinician mode the birthday column is 100 wide, otherwise 0. Passing the same
            // value as minimum, width and maximum stops the user from resizing it.
            var birthdayWidth = Config.ApplicationSettings.IsClincianMode ? 100 : 0;
            ListViewLayout.RangeColumn.ApplyWidth(this.colPatientDayOfBirth, birthdayWidth, birthdayWidth, birthdayWidth);
            //Hide the 'ParentNode' (which is Treatment Name) column in clinician mode. 
            ListViewLayout.RangeColumn.ApplyWidth(this.colId, 100, 100, 150, false);
            // The proportional ratios share the remaining width. With all three visible, the
            // ratios 3:2:2 give the patient name 3/7 of it and the name and technician columns 2/7
            // each. A ratio of 0 hides the column.
            ListViewLayout.ProportionalColumn.ApplyWidth(this.colPatientName, 3);
            ListViewLayout.ProportionalColumn.ApplyWidth(this.colName, Config.ApplicationSettings.IsClincianMode ? 0 : 2);
            ListViewLayout.ProportionalColumn.ApplyWidth(this.colTechnician, Config.ApplicationSettings.TechnicianSelectionEnabled ? 2 : 0);

            // Refresh the columns
            _listViewLayoutManager.Refresh();
            // The unique-id column is shown only while its search checkbox is checked, and
            // cb_CheckedUnchecked keeps it in step afterwards.
            UpdateProjectUniqueIdColumnVisibility(cbUniqueId.IsChecked.GetValueOrDefault(false));

            var autosizeWidth = colSource.ActualWidth;
            // The status column gets width only when at least one row has a non-empty status. The
            // Refresh inside UpdateColumnVisibility applies the width before ActualWidth is read
            // on the next line.
            UpdateDentalshareStatusColumnVisibility(TreatmentDescriptionList.Any(t=> !String.IsNullOrEmpty(t.DentalshareStatus)));
            autosizeWidth += colLastStatus.ActualWidth;
            // In clinician mode a fixed 379 is added instead of the patient name and birthday
            // widths. For example, 25 for the source column, 0 for a hidden status column and 250
            // for the date column gives 25 + 0 + 250 + 379 = 654.
            autosizeWidth += colDateTime.ActualWidth + (Config.ApplicationSettings.IsClincianMode ? 379 : colPatientName.ActualWidth + colPatientDayOfBirth.ActualWidth);
            ButtonPanelWidth = new GridLength(autosizeWidth);
        }

        public GridLength ButtonPanelWidth {
            get { return _ButtonPanelWidth; }
            // Raises the change notification so the bound button panel picks up the new width.
            set { _ButtonPanelWidth = value; OnPropertyChanged("ButtonPanelWidth"); }
        }

        public void Sort(SortableListView listView, string colId, ListSortDirection sortOrder) {
            // The column is found by its SortPropertyName. If no column has that name, nothing
            // happens and the list keeps its current order.
            SortableGridViewColumn col = (listView.View as GridView).Columns.FirstOrDefault(c => (c as SortableGridViewColumn)?.SortPropertyName == colId) as SortableGridViewColumn;
            if (col != null) {
                listView.SortColumn = col;
                listView.SortDirection = sortOrder;
                // Marking the column as the default also makes it the one that SortByDefaultColumn
                // would pick.
                col.IsDefaultSortColumn = true;
                listView.Sort();
            }
        }
        #region Filtering
        /// <summary>
        /// The unread radio button maps to All here; FilterCallback applies the unread restriction
        /// separately by reading that button's IsChecked.
        /// </summary>
        private enum ProjectTypes {
            Local = 1,
            Imported = 2,
            All = 3
        }
        private static Dictionary<string, Brush> colorDictionary = new Dictionary<string, Brush>();
        /// <summary>
        /// One converter is shared by all instances. FilterCallback compares its string result
        /// against "Today", "ThisWeek", "LastWeek" and "Older".
        /// </summary>
        private static DentalDB.Converters.DateToIntervallConverter _dateToIntervalConverter = new DentalDB.Converters.DateToIntervallConverter();

        /// <summary>
        /// Each interval is one bit, and All = (1 &lt;&lt; 4) - 1 = 15 sets all four.
        /// FilterCallback compares with == rather than testing bits, and only single intervals or
        /// All are ever assigned.
        /// </summary>
        private enum TimeIntervals {
            Today = 1 << 0,
            ThisWeek = 1 << 1,
            LastWeek = 1 << 2,
            Older = 1 << 3,
            All = (1 << 4) - 1
        }

        /// <summary>
        /// Both filters start at All, so filterText_TextChanged does not install a predicate for
        /// them until a radio button changes.
        /// </summary>
        private ProjectTypes ProjectTypeFilter = ProjectTypes.All;
        private TimeIntervals ProjectIntervalFilter = TimeIntervals.All;

        /// <summary>
        /// The checks run in a fixed order: hidden rows, unread, project type, date interval, then
        /// search text. A row must pass every one of the first four. After that, a match in any
        /// checked text field is enough; for example, "smi" with Patient and Technician checked
        /// keeps a row whose patient or technician name contains "smi" in any letter case.
        /// </summary>
        private bool FilterCallback(object item) {
            TreatmentDescription treatmentDescription = item as TreatmentDescription;
            if (item == null) {
                return true;
            }
            string filterString = this.filterText.Text;
            // Rows with Moonlighting 1, the value that ExecuteHideTreatment sets, are dropped
            // unless the include-deleted checkbox is checked.
            if (!(cbIncludeDeletedProjects.IsChecked.GetValueOrDefault(false)) && (treatmentDescription.Moonlighting == 1)) {
                return false;
            }
            if (rbOnlyShowUnreadProjects.IsChecked.GetValueOrDefault() && !treatmentDescription.IsUnread) {
                return false;
            }
            if (ProjectTypeFilter == ProjectTypes.Local && !treatmentDescription.IsLocal) {
                return false;
            }
            if (ProjectTypeFilter == ProjectTypes.Imported && treatmentDescription.IsLocal) {
                return false;
            }
            // The converter is called with no target type, parameter or culture, and its result is
            // treated as a string. A row whose date gives no matching string fails every interval
            // filter except All.
            string dateInterval = _dateToIntervalConverter.Convert(treatmentDescription.Date, null, null, null) as string;
            if (ProjectIntervalFilter == TimeIntervals.Today && dateInterval != "Today") {
                return false;
            }
            if (ProjectIntervalFilter == TimeIntervals.ThisWeek && dateInterval != "ThisWeek") {
                return false;
            }
            if (ProjectIntervalFilter == TimeIntervals.LastWeek && dateInterval != "LastWeek") {
                return false;
            }
            if (ProjectIntervalFilter == TimeIntervals.Older && dateInterval != "Older") {
                return false;
            }
            //if filterbox is empty every treatment fits
            if (String.IsNullOrEmpty(filterString)) {
                return true;
            }

            // Client matching uses ClientNameImportAware, and a null value never matches.
            if (cbClient.IsChecked.GetValueOrDefault(false)) {
                if (treatmentDescription.ClientNameImportAware != null && treatmentDescription.ClientNameImportAware.IndexOf(filterString, StringComparison.InvariantCultureIgnoreCase) >= 0) {
                    return true;
                }
            }

            if (cbPatient.IsChecked.GetValueOrDefault(false)) {
                if (treatmentDescription.PatientName != null && treatmentDescription.PatientName.IndexOf(filterString, StringComparison.InvariantCultureIgnoreCase) >= 0) {
                    return true;
                }
            }

            if (cbTech.IsChecked.GetValueOrDefault(false)) {
                if (treatmentDescription.TechnicianName != null && treatmentDescription.TechnicianName.IndexOf(filterString, StringComparison.InvariantCultureIgnoreCase) >= 0) {
                    return true;
                }
            }

            // An empty or null UniqueId never matches the search text.
            if (cbUniqueId.IsChecked.GetValueOrDefault(false)) {
                var gcode = treatmentDescription.UniqueId;
                if (!String.IsNullOrEmpty(gcode) && gcode.IndexOf(filterString, StringComparison.InvariantCultureIgnoreCase) >= 0) {
                    return true;
                }
            }

            // Text was entered but no checked field contains it, so the row is hidden.
            return false;

        }
        #endregion
        internal void bLoadTreatment_Click(object sender, RoutedEventArgs e) {
            // The "Load" button of a row takes the mouse press, so its row is selected here.
            var rowDescription = sender is FrameworkElement ? ((FrameworkElement)sender).DataContext as TreatmentDescription : null;
            if (rowDescription != null) {
                lvLocalTreatments.SelectedItem = rowDescription;
            }
            // Exactly one row must be selected; both an empty and a multiple selection show the
            // message and load nothing.
            if (lvLocalTreatments == null || lvLocalTreatments.SelectedItems.Count != 1) {
                SolverenMessageBox.Show(ConfigBase.Translation["SelectTreatmentFirst"]);
                return;
            }
            TreatmentDescription td = lvLocalTreatments.SelectedItem as TreatmentDescription;
            // Only unread rows pay for the database write below; a read row goes straight to
            // loading.
            if (td.IsUnread) {
                // The handler is detached while IsUnread is cleared and attached again right
                // after. Removing with a new delegate works because delegates with the same target
                // and method compare equal.
                lvLocalTreatments.SelectionChanged -= new SelectionChangedEventHandler(lvLocalTreatments_SelectionChanged);
                td.IsUnread = false;
                lvLocalTreatments.SelectionChanged += new SelectionChangedEventHandler(lvLocalTreatments_SelectionChanged);
                try {
                    ISession session = DentalDB.DataAccess.HibernateUtil.Instance.GetSession();
                    ITransaction tx = session.BeginTransaction();
                    // Writes the row's current Flags value back with raw SQL, in its own session
                    // and transaction, so only the flags column of that row changes. If this
                    // fails, the error is shown and loading still goes on.
                    ISQLQuery q = session.CreateSQLQuery("UPDATE Treatment set flags=:flags WHERE treatment_id=:id");
                    q.SetInt64("flags", td.Flags);      
                    q.SetInt64("id", td.RecordId);
                    q.ExecuteUpdate();
                    tx.Commit();
                }
                catch (Exception ex) {
                    SolverenMessageBox.Show(DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                }
                finally {
                    DentalDB.DataAccess.HibernateUtil.Instance.CloseSession();
                }
            }
            Treatment treatment = null;
            try {
                // The full Treatment is fetched by RecordId. The handler tells a row deleted
                // elsewhere apart from other errors by the inner exception's message text.
                treatment = DAOFactory.TreatmentDAO.GetItem(td.RecordId);
            } catch (Exception ex) {
                treatment = null;
                if (ex.InnerException != null && ex.InnerException.Message.StartsWith("No row with the given identifier exists")) {
                    SolverenMessageBox.Show("This treatment has been removed by another user that used another PC");
                    // The row is dropped from the bound list so it disappears at once; treatment
                    // stays null, so nothing is loaded.
                    _treatmentDescriptionList.Remove(td);
                } else {
                    ErrorReporting.HandleException(ex);
                }
            }
            if (treatment != null) {
                // Every tooth work is marked as old and the treatment as saved before it is handed
                // over.
                foreach (ToothWork tw in treatment.ToothList) {
                    tw.IsOldWork = true;
                }
                treatment.TreatmentSaved = true;
                ErrorReporting.AddSessionEvent("Loading treatment " + treatment.TraceId);
                // The controller gets the treatment first, then the load window is closed.
                Controller.SetTreatment(treatment);
                Controller.CloseLoadTreatmentWindow();
            }
        }

        private void lvTreatments_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            DependencyObject dep = (DependencyObject)e.OriginalSource; // find selected row
            // Only a double click that lands inside a row container loads anything; clicks on the
            // header or on empty space are ignored.
            ListViewItem item = this.lvLocalTreatments.ContainerFromElement(dep) as ListViewItem;
            if (item != null) {
                // With a null sender, bLoadTreatment_Click works on the selection the double click
                // has just made.
                bLoadTreatment_Click(null, null);
            }
        }

        private void TreatmentListView_Unloaded(object sender, RoutedEventArgs e) {
            // The sort is saved only if a column is being sorted; otherwise the last saved value
            // is kept.
            if (lvLocalTreatments.SortColumn != null) {
                ColumnSortInfoLocals = new SortInfo() {
                    ColumnId = lvLocalTreatments.SortColumn.SortPropertyName,
                    SortDirection = lvLocalTreatments.SortDirection
                };
            }
        }
        /// <summary>
        /// Static, so every instance shares it and the sort survives closing and reopening the view
        /// within the process.
        /// </summary>
        private static SortInfo ColumnSortInfoLocals = null;

        /// <summary>
        /// Recomputes the three context-menu flags from the current selection. Hide is offered if
        /// any selected row has Moonlighting 0 and Restore if any has Moonlighting 1, so a mixed
        /// selection offers both.
        /// </summary>
        private void lvLocalTreatments_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            var listView = sender as ListView;
            // Calls with a null sender return here without changing any flag.
            if (listView == null)
                return;

            IsShowInExplorerButtonVisible = listView.SelectedItems.Count > 0;
            var treatments = listView.SelectedItems.Cast<TreatmentDescription>();
            IsHideTreatmentButtonVisible = (listView.SelectedItems.Count > 0) && (treatments != null && treatments.FirstOrDefault(b => b.Moonlighting == 0) != null);
            IsRestoreTreatmentButtonVisible = (listView.SelectedItems.Count > 0) && (treatments != null && treatments.FirstOrDefault(b => b.Moonlighting == 1) != null);
            // IsContextMenuVisible depends on the selection count, so it is re-read after every
            // selection change.
            OnPropertyChanged("IsContextMenuVisible");
        }

        private void filterText_TextChanged(object sender, RoutedEventArgs e) {
            if (lvLocalTreatments == null)
                return;
            // The filter goes on the default view of the bound list, which is the same view the
            // ListView displays.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(this.lvLocalTreatments.ItemsSource);
            if (dataView != null) {
                // The predicate is installed only when some filter is active. With the unread
                // option off, include-deleted checked, empty text and both radio filters at All,
                // Filter is set to null and every row shows without calling FilterCallback.
                // Assigning Filter makes the view evaluate its rows again.
                dataView.Filter = rbOnlyShowUnreadProjects.IsChecked.GetValueOrDefault() || !cbIncludeDeletedProjects.IsChecked.GetValueOrDefault() || filterText.Text != "" || (ProjectTypeFilter != ProjectTypes.All || ProjectIntervalFilter != TimeIntervals.All) ? new System.Predicate<object>(FilterCallback) : null;
                UpdateUnreadCount();
            }
        }

        /// <summary>
        /// Counts over the whole list, not the filtered view. Hidden rows count only while
        /// include-deleted is checked; for example, 5 unread rows of which 2 are hidden show "(3)".
        /// </summary>
        private void UpdateUnreadCount() {
            this.lblOnlyShowUnreadProjects.Content = string.Format("({0})", TreatmentDescriptionList.Where(x => ((x.Moonlighting != 1 || cbIncludeDeletedProjects.IsChecked.GetValueOrDefault()) && x.IsUnread)).Count());
        }

        private void cb_CheckedUnchecked(object sender, RoutedEventArgs e) {
            // Guards against calls made before all four checkboxes and the list exist.
            if (cbClient == null || cbPatient == null || cbTech == null || cbUniqueId == null)
                return;
            UpdateProjectUniqueIdColumnVisibility(cbUniqueId.IsChecked.GetValueOrDefault(false));

            // With no text field checked, the text box is disabled and the predicate is removed
            // outright. Removing it also lifts the hidden, unread, type and interval filters until
            // filterText_TextChanged runs again.
            if (!(cbClient.IsChecked.GetValueOrDefault(false) || cbPatient.IsChecked.GetValueOrDefault(false) || cbTech.IsChecked.GetValueOrDefault(false) || cbUniqueId.IsChecked.GetValueOrDefault(false))) {
                this.filterText.IsEnabled = false;
                ICollectionView dataView = CollectionViewSource.GetDefaultView(this.lvLocalTreatments.ItemsSource);
                dataView.Filter = null;
            } else {
                this.filterText.IsEnabled = true;
                this.filterText.Focus();
                // Rebuilds the predicate, because FilterCallback reads the checkboxes each time it
                // runs.
                filterText_TextChanged(null, null);
            }
        }

        private void UpdateDentalshareStatusColumnVisibility(bool show) {
            // A visible status column gets ratio 1 and a hidden one gets 0.
            UpdateColumnVisibility(colLastStatus, ratio: 1, show: show);
        }

        private void UpdateProjectUniqueIdColumnVisibility(bool show) {
            // The column may not exist yet when a checkbox event fires early.
            if (colProjectUniqueId == null)
                return;
            UpdateColumnVisibility(colProjectUniqueId, ratio: 2, show: show);
        }

        /// <summary>
        /// A ratio of 0 collapses the column; Refresh then applies the new widths through the
        /// manager created in UserControl_Loaded.
        /// </summary>
        private void UpdateColumnVisibility(SortableGridViewColumn col, int ratio, bool show) {
            if (show)
                ListViewLayout.ProportionalColumn.ApplyWidth(col, ratio);
            else
                ListViewLayout.ProportionalColumn.ApplyWidth(col, 0);

            // Refresh the columns
            this._listViewLayoutManager.Refresh();
        }

        #region Context Menu Handling
        /// <summary>
        /// Turns a command parameter into a list. Any IList, such as SelectedItems, is returned as
        /// it is, and a single TreatmentDescription is wrapped in a new one-item list. Anything
        /// else gives null, which the CanExecute handlers treat as disabled.
        /// </summary>
        System.Collections.IList GetTreatmentDescriptionListOrNull(object @object) {
            if (@object == null)
                return null;

            System.Collections.IList list = @object as System.Collections.IList;
            if (list == null) {
                var item = @object as TreatmentDescription;
                if (item == null)
                    return null;

                list = new List<TreatmentDescription>();
                list.Add(item);
            }

            return list;
        }

        #region ExecuteRestoreTreatment members
        internal void ExecuteRestoreTreatment(object sender, ExecutedRoutedEventArgs e) {
            System.Collections.IList treatments = GetTreatmentDescriptionListOrNull(e.Parameter);
            ISession session = DentalDB.DataAccess.HibernateUtil.Instance.GetSession();

            if (treatments == null) {
                return;
            }
            // _enforceClose makes the next read of IsContextMenuVisible return false, and the
            // notification that follows triggers that read.
            _enforceClose = treatments.Count > 0;
            OnPropertyChanged("IsContextMenuVisible");
            StringBuilder output = new StringBuilder();
            // The parameter is copied first, because changing Moonlighting can refilter the list
            // and change SelectedItems while the loop is still running over it.
            treatments = new System.Collections.ArrayList(treatments);
            try {
                ITransaction tx = session.BeginTransaction();
                foreach (object selectedItem in treatments) {
                    TreatmentDescription td = selectedItem as TreatmentDescription;
                    // Only hidden rows are restored. The lock owner is read fresh from the
                    // database, and each locked row adds a line to one combined message instead of
                    // stopping the loop.
                    if (td != null && td.Moonlighting == 1) {

                        string lockedBy = session.CreateQuery("SELECT t.LockedBy FROM Treatment t WHERE t.RecordId=:recordId").SetInt64("recordId", td.RecordId).UniqueResult<string>();
                        if (Treatment.IsLocked(lockedBy)) {
                            output.AppendLine(ConfigBase.Translation.StringFormat("TreatmentLockedByUserError", td.RecordId, Controller.GetLockName(lockedBy)));
                        } else {
                            td.Moonlighting = 0;
                            session.CreateSQLQuery("Update Treatment set moonlighting=:moonlighting where treatment_id=:id").SetInt32("moonlighting", 0).SetInt64("id", td.RecordId).ExecuteUpdate();
                        }
                    }
                }
                // One transaction covers every restored row.
                tx.Commit();
            } catch (Exception ex) {
                ErrorReporting.HandleException(ex);
            } finally {
                DentalDB.DataAccess.HibernateUtil.Instance.CloseSession();
                // Runs even after a failure, since restoring hidden rows changes which unread rows
                // are counted.
                UpdateUnreadCount();
            }
            if (output.Length > 0) {
                SolverenMessageBox.Show(output.ToString());
            }
        }
        /// <summary>
        /// Enabled as soon as one row in the parameter has Moonlighting 1; a null or unsupported
        /// parameter disables it.
        /// </summary>
        internal void CanExecuteRestoreTreatment(object sender, CanExecuteRoutedEventArgs e) {
            var treatments = GetTreatmentDescriptionListOrNull(e.Parameter);
            if (treatments == null) {
                e.CanExecute = false;
                return;
            }
            foreach (var item in treatments) {
                var description = item as TreatmentDescription;
                if (description != null && description.Moonlighting == 1) {
                    e.CanExecute = true;
                    return;
                }
            }
            e.CanExecute = false;
        }
        #endregion
        #region ExecuteHideTreatment members
        /// <summary>
        /// Works like ExecuteRestoreTreatment in the other direction: visible rows get Moonlighting
        /// 1. On failure the transaction is rolled back before the error is reported.
        /// </summary>
        internal void ExecuteHideTreatment(object sender, ExecutedRoutedEventArgs e) {
            System.Collections.IList treatments = GetTreatmentDescriptionListOrNull(e.Parameter);
            if (treatments == null) {
                return;
            }
            _enforceClose = treatments.Count > 0;
            OnPropertyChanged("IsContextMenuVisible");
            // The selection is copied before the loop for the same reason as in restore: hidden
            // rows can leave the filtered view and the selection.
            treatments = new System.Collections.ArrayList(treatments);

            ISession session = DentalDB.DataAccess.HibernateUtil.Instance.GetSession();
            ITransaction tx = null;
            StringBuilder output = new StringBuilder();
            try {
                tx = session.BeginTransaction();

                foreach (object selectedItem in treatments) {
                    TreatmentDescription td = selectedItem as TreatmentDescription;
                    if (td != null && td.Moonlighting == 0) {
                        string lockedBy = session.CreateQuery("SELECT t.LockedBy FROM Treatment t WHERE t.RecordId=:recordId").SetInt64("recordId", td.RecordId).UniqueResult<string>();
                        if (Treatment.IsLocked(lockedBy)) {
                            output.AppendLine(ConfigBase.Translation.StringFormat("TreatmentLockedByUserError", td.RecordId, Controller.GetLockName(lockedBy)));
                        } else {
                            td.Moonlighting = 1;
                            session.CreateSQLQuery("Update Treatment set moonlighting=:moonlighting where treatment_id=:id").SetInt32("moonlighting", 1).SetInt64("id", td.RecordId).ExecuteUpdate();
                        }
                        OnPropertyChanged("Moonlighting");
                    }
                }
                tx.Commit();
            } catch (Exception ex) {
                if (tx != null) tx.Rollback();
                ErrorReporting.HandleException(ex);
            } finally {
                DentalDB.DataAccess.HibernateUtil.Instance.CloseSession();
                // Hiding rows changes the unread count whenever include-deleted is unchecked.
                UpdateUnreadCount();
            }
            if (output.Length > 0) {
                SolverenMessageBox.Show(output.ToString());
            }
        }

        /// <summary>
        /// Enabled as soon as one row in the parameter has Moonlighting 0.
        /// </summary>
        internal void CanExecuteHideTreatment(object sender, CanExecuteRoutedEventArgs e) {
            var treatments = GetTreatmentDescriptionListOrNull(e.Parameter);
            if (treatments == null) {
                e.CanExecute = false;
                return;
            }
            foreach (var item in treatments) {
                var description = item as TreatmentDescription;
                if (description != null && description.Moonlighting == 0) {
                    e.CanExecute = true;
                    return;
                }
            }
            e.CanExecute = false;
        }
        #endregion

        #region ExecuteDeleteTreatment
        /// <summary>
        /// Purges rows for good, and only rows with Moonlighting 1. A TreatmentDescription
        /// parameter purges that single row; any other parameter purges every hidden row the list
        /// currently shows. If the controller's current treatment is among them, the whole command
        /// stops before anything is deleted.
        /// </summary>
        internal void ExecuteDeleteTreatment(object sender, ExecutedRoutedEventArgs e) {
            //get list of treatments to purge
            object param = e.Parameter;
            List<TreatmentDescription> descs = new List<TreatmentDescription>();
            // Iterating this view goes through the rows the list currently shows after filtering,
            // so hidden rows are included only while include-deleted is checked.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(this.lvLocalTreatments.Items);
            bool fromContextMenu = false;
            if (param is TreatmentDescription) {
                //exec called from context menu -> singular
                fromContextMenu = true;
                TreatmentDescription item = param as TreatmentDescription;
                if (item.Moonlighting == 1) {
                    if (!item.RecordId.Equals(Controller.CurrentTreatment.RecordId))
                        descs.Add(item);
                    else {
                        //if current treatment is selected - show error message and exit
                        SolverenMessageBox.Show(ConfigBase.Translation["DentalDB.Messages.PurgeImpossibleTreatmentInUse"]);
                        return;
                    }
                }
            } else if (dataView != null) {
                foreach (object item in dataView) {
                    var desc = item as TreatmentDescription;
                    if (desc.Moonlighting == 1) {
                        if (!desc.RecordId.Equals(Controller.CurrentTreatment.RecordId))
                            descs.Add(desc);
                        else {
                            //if current treatment is selected - show error message and exit
                            SolverenMessageBox.Show(ConfigBase.Translation["DentalDB.Messages.PurgeImpossibleTreatmentInUse"]);
                            return;
                        }
                    }
                }
            }
            // Shows a message and stops when there is nothing to purge, for example when a single
            // row passed in is not hidden.
            if (descs.Count == 0) {
                SolverenMessageBox.Show(ConfigBase.Translation["NoTreatmentsToPurge"]);
                return;
            }
            // The answer is the index of the chosen button: 0 purges the rows and their data
            // folders, 1 purges only the database rows, and 2 cancels.
            int purgeConfirmationResult = MultiMessageBox.Show(fromContextMenu ? "DentalDB.Messages.ConfirmPurgeTreatment" : "DentalDB.Messages.ConfirmPurgeTreatment.Multiple", new[] { "DentalDB.Messages.ConfirmPurgeTreatment.Yes", "DentalDB.Messages.ConfirmPurgeTreatment.No", "DentalDB.Messages.ConfirmPurgeTreatment.Cancel" });
            if (purgeConfirmationResult == 2) return;
            bool deleteProjectData = purgeConfirmationResult == 0;
            //in case of non project specific paths (for more details - see CR - 3.2.1, CR – 3.2.3, CR – 3.2.6, CR –3.2.2(Option 2): Path based on scan type level),
            //it can potentially remove several projects at once, so need additional confirmation
            if (deleteProjectData && !Config.ApplicationSettings.IsPathTemplateProjectSpecific) {
                int confirmationResult = MultiMessageBox.Show("Warning.ProjectFileDataRemoving.ToManyFilesCouldBeRemoved", new[] { "Warning.ProjectFileDataRemoving.ToManyFilesCouldBeRemoved.Remove", "Warning.ProjectFileDataRemoving.ToManyFilesCouldBeRemoved.Cancel" });
                deleteProjectData = confirmationResult == 0;
            }
            StringBuilder output = new StringBuilder();
            foreach (TreatmentDescription item in descs) {
                // Each row gets its own session and transaction, so a locked or failing row does
                // not stop the others.
                ISession session = DentalDB.DataAccess.HibernateUtil.Instance.GetSession();
                ITransaction tx = null;
                bool success = false;
                // The folder path is taken from the description before the row is deleted.
                var pathToDelete = item.FullPath;

                try {
                    tx = session.BeginTransaction();
                    string lockedBy = session.CreateQuery("SELECT t.LockedBy FROM Treatment t WHERE t.RecordId=:recordId").SetInt64("recordId", item.RecordId).UniqueResult<string>();
                    if (Treatment.IsLocked(lockedBy))
                        output.AppendLine(ConfigBase.Translation.StringFormat("TreatmentLockedByUserError", item.RecordId, Controller.GetLockName(lockedBy)));
                    else {
                        success = true;
                        // The HQL delete removes the row by its RecordId.
                        session.Delete("FROM Treatment t WHERE t.RecordId= ? ", item.RecordId, NHibernateUtil.Int64);
                    }

                    tx.Commit();

                    // The row leaves the list, and its folder is considered, only after the commit
                    // has succeeded.
                    if (success) {
                        TreatmentDescriptionList.Remove(item);
                        if (deleteProjectData) {
                            if (deleteProjectData) {
                                //prevent removal of application data path
                                var projectDirectoryRemovalRequired = false;
                                if (Directory.Exists(pathToDelete)) {
                                    // The folder is removed only if it exists and, after
                                    // normalizing, matches neither data storage root. For example,
                                    // "c:/data/" and a root of "C:\Data" both become "C:\DATA", so
                                    // that folder is kept and the skip is traced.
                                    var directoryRemovalRequired = !String.Equals(NormalizePath(pathToDelete), NormalizePath(Config.ApplicationSettings.DataStoragePath), StringComparison.OrdinalIgnoreCase)
                                        && !String.Equals(NormalizePath(pathToDelete), NormalizePath(Config.ApplicationSettings.DataStoragePathReceived), StringComparison.OrdinalIgnoreCase);
                                    projectDirectoryRemovalRequired = directoryRemovalRequired;
                                    if (directoryRemovalRequired) {
                                        try {
                                            Directory.Delete(pathToDelete, true);
                                        } catch (Exception ex) {
                                            var errorMsg = "An error occured while removing directory {0} with reconstruction data for job to purge.\n Error details: \n {1}";
                                            // The English text is the fallback, and TryTranslate
                                            // replaces it when a translation exists.
                                            ConfigBase.Translation.TryTranslate("DentalDB.Error.JobDirRemovalFailed", ref errorMsg);
                                            SolverenMessageBox.Show(string.Format(errorMsg, pathToDelete, ex.Message));
                                        }
                                    }
                                }
                                if (!projectDirectoryRemovalRequired) {
                                    Trace.WriteLine("Purge project: resolved to cad-data dir. Ignoring:" + pathToDelete);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex) {
                    ErrorReporting.HandleException(ex);
                }
                finally {
                    DentalDB.DataAccess.HibernateUtil.Instance.CloseSession();
                    // Runs after each row, whether it succeeded or not.
                    UpdateUnreadCount();
                }
            }
            if (output.Length > 0)
                SolverenMessageBox.Show(output.ToString());
            // Refreshing the view makes the list drop purged rows and apply the current filter
            // again.
            if (dataView != null)
                dataView.Refresh();
            // Brings the owning window back to the front after the dialogs shown above.
            Window w = Window.GetWindow(this);
            if (w != null) w.Activate();
        }

        private static string NormalizePath(string path) {
            // Example: "c:/data/" and "C:\Data" both become "C:\DATA". The Uri step also accepts
            // file URIs. An empty path (a storage root not set) stays empty.
            if (string.IsNullOrEmpty(path)) return path;
            Uri uri;
            // Path.GetFullPath also resolves a relative path against the current directory, so
            // "data" and its absolute form compare equal.
            return System.IO.Path.GetFullPath(Uri.TryCreate(path, UriKind.Absolute, out uri) ? uri.LocalPath : path)
                       .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                       .ToUpperInvariant();
        }

        /// <summary>
        /// With no single row as the parameter, the command is always enabled, and
        /// ExecuteDeleteTreatment itself reports when there is nothing to purge.
        /// </summary>
        internal void CanExecuteDeleteTreatment(object sender, CanExecuteRoutedEventArgs e) {
            if (e.Parameter is TreatmentDescription) {
                TreatmentDescription item = e.Parameter as TreatmentDescription;
                e.CanExecute = item != null && item.Moonlighting == 1;
            } else {
                e.CanExecute = true;
            }
        }
        #endregion

        #region ExecuteOpenInExplorer
        internal void ExecuteOpenInExplorer(object sender, ExecutedRoutedEventArgs e) {
            System.Collections.IList treatments = GetTreatmentDescriptionListOrNull(e.Parameter);
            if (treatments == null) {
                return;
            }

            // Closes the context menu in the same way as the hide and restore commands.
            _enforceClose = treatments.Count > 0;
            OnPropertyChanged("IsContextMenuVisible");

            // Opens one folder per selected row, so two rows that share a folder open it twice.
            foreach (var item in treatments) {
                var description = item as TreatmentDescription;
                if (description != null) {
                    OpenInExplorer(description.FullPath);
                }
            }
        }

        /// <summary>
        /// Empty paths and folders that do not exist are skipped without a message.
        /// </summary>
        private void OpenInExplorer(string path) {
            if (string.IsNullOrEmpty(path))
                return;

            if (!Directory.Exists(path))
                return;

            try {
                // Starting a directory path goes through the shell, which opens the folder. Any
                // failure to start is ignored.
                System.Diagnostics.Process.Start(path);
            }
            catch { }
        }

        internal void CanExecuteOpenInExplorer(object sender, CanExecuteRoutedEventArgs e) {
            // Always enabled, because OpenInExplorer already skips rows without a usable folder.
            e.CanExecute = true;
        }
        #endregion

        #endregion
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when there are subscribers.
        /// </summary>
        protected void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region LocalTabHeaderVisibility
        /// <summary>
        /// Defaults to Visible, so the local tab header shows unless a caller sets this property.
        /// </summary>
        private static readonly DependencyProperty LocalTabHeaderVisibilityProperty =
        DependencyProperty.Register("LocalTabHeaderVisibility", typeof(Visibility), typeof(TreatmentListView),
        new PropertyMetadata(Visibility.Visible));

        public Visibility LocalTabHeaderVisibility {
            get {
                return (Visibility)this.GetValue(LocalTabHeaderVisibilityProperty);
            }
            set {
                this.SetValue(LocalTabHeaderVisibilityProperty, value);
            }
        }
        #endregion

        #region ImportedTabVisibility
        /// <summary>
        /// Defaults to Visible in the same way.
        /// </summary>
        private static readonly DependencyProperty ImportedTabVisibilityProperty =
        DependencyProperty.Register("ImportedTabVisibility", typeof(Visibility), typeof(TreatmentListView),
            new PropertyMetadata(Visibility.Visible));

        public Visibility ImportedTabVisibility {
            get {
                return (Visibility)this.GetValue(ImportedTabVisibilityProperty);
            }
            set {
                this.SetValue(ImportedTabVisibilityProperty, value);
            }
        }
        #endregion

        private void rbProjectTypeChanged(object sender, RoutedEventArgs e) {
            // The unread button maps to All, because FilterCallback reads that button's IsChecked
            // to apply the unread restriction.
            if (sender == rbShowAllProjects || sender == rbOnlyShowUnreadProjects)
                ProjectTypeFilter = ProjectTypes.All;
            else if (sender == rbShowImportedOnly)
                ProjectTypeFilter = ProjectTypes.Imported;
            else if (sender == rbShowLocalOnly)
                ProjectTypeFilter = ProjectTypes.Local;

            // Rebuilds the predicate so the new type filter takes effect.
            filterText_TextChanged(null, null);
        }

        /// <summary>
        /// Each interval radio button sets one TimeIntervals value, and the list is filtered again.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e) {
            if (sender == rbShowAnyTimeProjects)
                ProjectIntervalFilter = TimeIntervals.All;
            else if (sender == rbShowTodayProjects)
                ProjectIntervalFilter = TimeIntervals.Today;
            else if (sender == rbShowThisWeekProjects)
                ProjectIntervalFilter = TimeIntervals.ThisWeek;
            else if (sender == rbShowLastWeekProjects)
                ProjectIntervalFilter = TimeIntervals.LastWeek;
            else if (sender == rbShowOlderProjects)
                ProjectIntervalFilter = TimeIntervals.Older;
            filterText_TextChanged(null, null);
        }

        private void cbIncludeDeletedProjects_Click(object sender, RoutedEventArgs e) {
            // The checkbox changes both the filter and the unread count, and
            // filterText_TextChanged updates both.
            filterText_TextChanged(null, null);
        }
        #region Context Menu Handling

        /// <summary>
        /// Set by a right click that should open the menu and cleared by any other click.
        /// </summary>
        private bool _isContextMenuRequested = false;
        /// <summary>
        /// A one-shot flag: IsContextMenuVisible consumes it and returns false exactly once.
        /// </summary>
        private bool _enforceClose = false;
        /// <summary>
        /// A right click closes the menu if it is open, and otherwise opens it only when some menu
        /// item applies or include-deleted is checked. Any other mouse button closes it.
        /// </summary>
        private void Grid_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {

            if (e.ChangedButton == System.Windows.Input.MouseButton.Right) {
                if (contextMenuPanel.Visibility == System.Windows.Visibility.Visible) {
                    _isContextMenuRequested = false;
                    _enforceClose = true;
                } else if (this.IsHideTreatmentButtonVisible || this.IsRestoreTreatmentButtonVisible || this.IsShowInExplorerButtonVisible || cbIncludeDeletedProjects.IsChecked.GetValueOrDefault() == true) {
                    _isContextMenuRequested = true;
                } else {
                    _isContextMenuRequested = false;
                }
            } else {
                _enforceClose = true;
                _isContextMenuRequested = false;
            }
            OnPropertyChanged("IsContextMenuVisible");
        }
        /// <summary>
        /// The one-shot close wins over everything else. After that, the menu shows when more than
        /// one row is selected or a right click asked for it. For example, right after a hide with
        /// three rows selected the first read returns false; a later read returns true again.
        /// </summary>
        public bool IsContextMenuVisible {
            get {
                if (_enforceClose) {
                    _enforceClose = false;
                    return false;
                } else return this.lvLocalTreatments.SelectedItems.Count > 1 || _isContextMenuRequested;
            }
        }

        #region IsShowInExplorerButtonVisible

        private bool _isShowInExplorerButtonVisible = false;

        /// <summary>
        /// Describes if the 'Open in Explorer' Menu item is visible.
        /// </summary>
        public bool IsShowInExplorerButtonVisible {
            // The setter notifies bindings so the menu item follows the selection.
            get { return _isShowInExplorerButtonVisible; }
            set { _isShowInExplorerButtonVisible = value; OnPropertyChanged("IsShowInExplorerButtonVisible"); }
        }
        #endregion

        #region IsHideWorkButtonVisible

        private bool _isHideTreatmentButtonVisible = false;

        /// <summary>
        /// Describes if the 'Hide Work' Menu item is visible.
        /// </summary>
        public bool IsHideTreatmentButtonVisible {
            // The flag is recomputed from the selection in lvLocalTreatments_SelectionChanged.
            get { return _isHideTreatmentButtonVisible; }
            set { _isHideTreatmentButtonVisible = value; OnPropertyChanged("IsHideTreatmentButtonVisible"); }
        }
        #endregion

        #region IsRestoreWorkButtonVisible

        private bool _isRestoreTreatmentButtonVisible = false;

        /// <summary>
        /// Describes if the 'Restore Work' Menu item is visible.
        /// </summary>
        public bool IsRestoreTreatmentButtonVisible {
            // True when at least one selected row is hidden.
            get { return _isRestoreTreatmentButtonVisible; }
            set { _isRestoreTreatmentButtonVisible = value; OnPropertyChanged("IsRestoreTreatmentButtonVisible"); }
        }
        #endregion

        #endregion

        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            // Closing is left to the controller, which also closes this window after a load.
            Controller.CloseLoadTreatmentWindow();
        }

        #region IDentalToolWindowConfirmOrRequestClosing members
        public bool ConfirmClosing() {
            // Closing is never refused, so Close raises RequestClosing whenever a handler is
            // subscribed.
            return true;
        }

        public void Close() {
            if (RequestClosing != null && ConfirmClosing())
                RequestClosing(this);
        }

        public event RequestClosingEvent RequestClosing;       
        #endregion

        /// <summary>
        /// Turns mouse-wheel scrolling into page flips. Scrolling down moves to the next page
        /// unless the viewer is on the last page, and scrolling up moves back unless it is on page
        /// 1. At either end the event stays unhandled and goes on to the parent.
        /// </summary>
        private void FlowDocumentPageViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            var viewer = (FlowDocumentPageViewer)sender;
            if (e.Delta < 0 && viewer.PageCount > viewer.MasterPageNumber) {
                viewer.NextPage();
                e.Handled = true;
            } else if (e.Delta > 0 && viewer.MasterPageNumber > 1) {
                viewer.PreviousPage();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Opens the details window (folder status, load, hide, restore, purge) of the selected order.
        /// </summary>
        private void DetailsButton_Click(object sender, RoutedEventArgs e) {
            // Does nothing when no row is selected; with several rows selected, the primary
            // selected item is used.
            var description = lvLocalTreatments.SelectedItem as TreatmentDescription;
            if (description != null) {
                // The window is modeless, is owned by this view's window and gets a reference to
                // this view.
                new TreatmentDetailsWindow(this) { Owner = Window.GetWindow(this), TreatmentDescription = description }.Show();
            }
        }

        /// <summary>
        /// Runs whenever the preview's visibility changes, in both directions, and passes it the
        /// folder and project id of the row it is bound to.
        /// </summary>
        private void TreatmentPreviewControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            var preview = sender as DentalDB.TreatmentPreview.TreatmentPreviewControl;
            if (preview != null) {
                var description = preview.DataContext as TreatmentDescription;
                if (description != null) {
                    preview.SetTreatmentPathInfo(description.FullPath, description.GetProjectId());
                }
            }
        }
    }
}
