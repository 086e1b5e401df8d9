/*
 * A WPF dialog control that steps through the material groups of a
 * ToothWorkMaterialGroupController one at a time. For each group it lets the user pick a
 * replacement WorkDefinition from the materials used by the group's work type, narrowed by the
 * group's restriction list and a regex-based filter combo box, and sorted per application
 * settings. QueryChangeMaterial builds the control, hosts it in a tool window and shows it
 * modally. The bound Command stores the chosen item on the current group and advances to the next
 * one. After the last group it raises RequestClosing with a true dialog result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DentalConfig;
using DentalDB.Base.WorkParameters.DAO;
using DentalDB.Base.WorkParameters.Model;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.DataAccess.Model;
using DentalDB.DentalObjects;
using DentalGUIHelper;
using GalaSoft.MvvmLight.CommandWpf;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Data;
using DentalConfig.ApplicationSettings;
using System.Text;
using DentalDB.DentalObjects.Utils;
using DentalDB.DentalObjects.Utils.Comparer;
using DentalConfigControl;

namespace DentalDB.Views
{
	/// <summary>
	/// Interaction logic for ToothWorkChangeMaterialControl.xaml
	/// </summary>
	public partial class ToothWorkChangeMaterialControl : UserControl, IDentalToolWindowConfirmOrRequestClosing, IDentalToolWindowDialogResult
	{
		/// <summary>
		/// QueryChangeMaterial appends this builder's contents to the caller's builder, but only
		/// after the dialog returned true.
		/// </summary>
		public StringBuilder ErrorString
		{
			get { return _errorString; }
		}

		/// <summary>
		/// Copies into the existing collection instead of replacing it, so anything bound to this
		/// instance sees the new items; value must not be null.
		/// </summary>
		public ObservableCollection<WorkType> WorkTypeList
		{
			set
			{
				_workTypeList.Clear();
				foreach (var iWorkType in value)
					_workTypeList.Add(iWorkType);
			}
			get { return _workTypeList; }
		}

		/// <summary>
		/// A null value only clears the list. Otherwise the selection is reset to -1 after filling,
		/// which is why any single-item preselection has to be applied after this setter runs.
		/// </summary>
		public ObservableCollection<WorkDefinition> NewWorkMaterialList
		{
			set {
				_newWorkMaterialList.Clear();
				if (value != null) {
					foreach (var iWorkDefinition in value)
						_newWorkMaterialList.Add(iWorkDefinition);

					_newMaterialListBox.SelectedIndex = -1;
				}
			}
			get { return _newWorkMaterialList; }
		}
		

		public ToothWorkMaterialGroup CurrentToothWorkMaterialGroup
		{
			set
			{
				_currentMaterialGroup = value;
				OnPropertyChanged("CurrentToothWorkMaterialGroup");
			}
			get { return _currentMaterialGroup; }
		}

		/// <summary>
		/// Read by the Command's CanExecute, so the command stays disabled while this is null.
		/// </summary>
		public WorkDefinition CurrentMaterial
		{
			set
			{
				_currentMaterial = value;
				OnPropertyChanged("CurrentMaterial");
			}
			get { return _currentMaterial; }
		}
		public ICommand Command
		{
			set
			{
				_command = value;
				OnPropertyChanged("Command");
			}
			get { return _command; }
		}

		/// <summary>
		/// Uses a default-constructed MaterialListLayout whenever the factory, its layout DAO or
		/// the stored item is missing.
		/// </summary>
		public uint ListBoxNumColumns
		{
			get
			{
				if (_daoFactory == null || _daoFactory.MaterialListLayoutDAO == null || _daoFactory.MaterialListLayoutDAO.GetItem() == null) {
					return new MaterialListLayout().Columns;
				}
				return _daoFactory.MaterialListLayoutDAO.GetItem().Columns;
			}
		}

		public uint ListBoxRowHeight
		{
			get
			{
				if (_daoFactory == null || _daoFactory.MaterialListLayoutDAO == null || _daoFactory.MaterialListLayoutDAO.GetItem() == null) {
					return new MaterialListLayout().RowHeight;
				}
				return _daoFactory.MaterialListLayoutDAO.GetItem().RowHeight;
			}
		}

		/// <summary>
		/// Derived from the row height and truncated by the cast, e.g. 135 / 3.64 = 37.08 gives 37.
		/// </summary>
		public int ListBoxLabelHeight
		{
			get
			{
				return (int) (ListBoxRowHeight/3.64);
			}
		}

		/// <summary>
		/// Truncated like the label height, e.g. 135 / 8.0 = 16.875 gives 16.
		/// </summary>
		public int ListBoxFontSize
		{
			get {
				return (int) (ListBoxRowHeight/8.0);
			}
		}

		public bool ListBoxShowMaterialName
		{
			get
			{
				if (_daoFactory == null || _daoFactory.MaterialListLayoutDAO == null || _daoFactory.MaterialListLayoutDAO.GetItem() == null) {
					return new MaterialListLayout().ShowMaterialName;
				}
				return _daoFactory.MaterialListLayoutDAO.GetItem().ShowMaterialName;
			}
		}
		
		/// <summary>
		/// Reads the layout from the factory built from the old work params, falling back to 135
		/// when it is unavailable.
		/// </summary>
		public uint ListBoxRowHeightOld
		{
			get
			{
				if (_oldDAOFactory == null || _oldDAOFactory.MaterialListLayoutDAO == null || _oldDAOFactory.MaterialListLayoutDAO.GetItem() == null) {
					return 135;
				}
				return _oldDAOFactory.MaterialListLayoutDAO.GetItem().RowHeight;
			}
		}

		public int ListBoxLabelHeightOld
		{
			get
			{
				return (int) (ListBoxRowHeightOld / 3.64);
			}
		}

		public int ListBoxFontSizeOld
		{
			get
			{
				return (int) (ListBoxRowHeightOld / 8.0);
			}
		}

		/// <summary>
		/// Defaults to showing the name when no old layout is available.
		/// </summary>
		public bool ListBoxShowMaterialNameOld
		{
			get
			{
				if (_oldDAOFactory == null || _oldDAOFactory.MaterialListLayoutDAO == null || _oldDAOFactory.MaterialListLayoutDAO.GetItem() == null) {
					return true;
				}
				return _oldDAOFactory.MaterialListLayoutDAO.GetItem().ShowMaterialName;
			}
		}

		// members start here

		private MaterialFilterDefinition _materialFilterDefinition;
		/// <summary>
		/// Set by CreateWorkMaterialList and consumed by CreateMaterialListBoxFromMaterialGroup
		/// once the list has been refilled.
		/// </summary>
		private bool _preselectSingleMaterial;
		private StringBuilder _errorString = new StringBuilder();
		private ToothWorkMaterialGroup _currentMaterialGroup;
		private WorkDefinition _currentMaterial;
		private ICommand _command;

		private readonly ObservableCollection<WorkType> _workTypeList = new ObservableCollection<WorkType>();
		private readonly ObservableCollection<WorkDefinition> _newWorkMaterialList = new ObservableCollection<WorkDefinition>();
		private readonly DAOFactory _daoFactory;
		private readonly DAOFactory _oldDAOFactory;
		private readonly WorkParamsInfo _oldWorkParamsInfo;
		private readonly WorkParamsInfo _newWorkParamsInfo;
		private readonly ToothWorkMaterialGroupController _materialGroupController;
		/// <summary>
		/// Index into MaterialGroupList of the group being edited; starts at 0 to match the group
		/// chosen in the constructor.
		/// </summary>
		private int _currentMaterialGroupIndex;

		public ToothWorkChangeMaterialControl(DAOFactory daoFactory, WorkParamsInfo oldInfo, WorkParamsInfo newInfo, ToothWorkMaterialGroupController groupController)
		{
			_daoFactory = daoFactory;
			// Without old params, _oldDAOFactory stays null and the *Old layout properties return
			// their fixed defaults.
			if (oldInfo != null)
				_oldDAOFactory = DAOFactory.CreateFromWorkParams(oldInfo);

			_oldWorkParamsInfo = oldInfo;
			_newWorkParamsInfo = newInfo;
			_materialGroupController = groupController;

			if (_materialGroupController.MaterialGroupList.Count > 0) {
				CurrentToothWorkMaterialGroup = _materialGroupController.MaterialGroupList.ElementAt(0);
			}

			// If loading work types fails, the dialog still opens with an empty list after showing
			// the error, so every group will get an empty material list.
			try {
				WorkTypeList = new ObservableCollection<WorkType>(_daoFactory.WorkTypeDAO.GetItems());
			}
			catch (Exception ex) {
				WorkTypeList = new ObservableCollection<WorkType>();
				var msg = "Critical Error occurred.\nError details:\n{0}";
				ConfigBase.Translation.TryTranslate("CriticalError", ref msg);
				var errorstr = DentalObjects.Utils.Utils.ExpandExceptionMessage(ex);
				SolverenMessageBox.Show(string.Format(msg, errorstr), "", MessageBoxButton.OK, MessageBoxImage.Error);
			}

			// ChangeMaterialStep reads the list box's SelectedItem directly, not CurrentMaterial;
			// CurrentMaterial only gates whether the command can run.
			Command = new RelayCommand(
				new Action(ChangeMaterialStep),
				() => (CurrentMaterial != null)
				);

			// Set before InitializeComponent so the XAML bindings resolve against this control as
			// soon as they are created.
			DataContext = this;
			
			InitializeComponent();
			// Must run after InitializeComponent because it uses the named controls, such as the
			// list box, filter box and buttons.
			CreateMaterialListBoxFromMaterialGroup(CurrentToothWorkMaterialGroup);
			VisualTreeConfigurator.Walk(this);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Raises the <see cref="PropertyChanged"/> event.</summary>
		/// <param name="propertyName">Name of the property that has changed.</param>
		protected void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Filtering only applies while the filter combo box is visible. When SetMaterialFilterBox
		/// collapsed it for lack of a filter definition, the filter is removed and all items show.
		/// </summary>
		private void UpdateMaterialFilter()
		{
			var view = CollectionViewSource.GetDefaultView(_newMaterialListBox.ItemsSource);
			if (view != null)
				view.Filter = _newMaterialFilterBox.Visibility == Visibility.Visible ? NewFilterCallback : (Predicate<object>)null;
		}

		/// <summary>
		/// An item shows if its short name is in AlwaysShow, or if the first filter whose regex
		/// matches it is the selected one. Example: with filters [A, B] and B selected, a name
		/// matching only B gives 1 and is shown, while a name matching both gives 0 and is hidden.
		/// </summary>
		private bool NewFilterCallback(object item)
		{
			var workDefinition = (WorkDefinition)item;
			if (_materialFilterDefinition != null && _materialFilterDefinition.AlwaysShow.Contains(workDefinition.Material.ShortName)) {
				return true;
			}
			var matchNumber = GetMatchNumber(_newMaterialFilterBox, workDefinition.Material.ShortName);
			if (matchNumber == _newMaterialFilterBox.SelectedIndex)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The first matching filter wins and its position is returned; -1 means none matched. The
		/// items must be MaterialFilter instances because the foreach casts each one.
		/// </summary>
		private int GetMatchNumber(ComboBox filterBox, string str)
		{
			var i = 0;
			foreach (MaterialFilter filter in filterBox.Items) {
				if (Regex.Match(str, filter.Regexp).Success)
					return i;
				i++;
			}
			return -1;
		}

		private void SelectNewMaterialFilter(object sender, SelectionChangedEventArgs e)
		{
			UpdateMaterialFilter();
		}

		/// <summary>
		/// A warning appears only when a translation exists for the key formed by the material
		/// short name plus ".MaterialWarning".
		/// </summary>
		private void SelectNewMaterial(object sender, SelectionChangedEventArgs e)
		{
			var newMaterial = _newMaterialListBox.SelectedItem as WorkDefinition;
			if (newMaterial == null)
				return;
			if (newMaterial.Material != null) {
				// show warning
				var message = "";
				if (ConfigBase.Translation.TryTranslate(newMaterial.Material.ShortName + ".MaterialWarning", ref message)) {
					SolverenMessageBox.Show(message);
				}
			}
		}


		/// <summary>
		/// The order matters: the filter box is set first because it assigns
		/// _materialFilterDefinition, which CreateWorkMaterialList reads. The preselection is
		/// applied only after NewWorkMaterialList has cleared the old selection. With a single
		/// group, OK replaces Next right away.
		/// </summary>
		private void CreateMaterialListBoxFromMaterialGroup(ToothWorkMaterialGroup materialGroup)
		{
			if (materialGroup != null) {
				SortMaterialView();

				_oldToothWorkLabel.Text = ConfigBase.Translation.StringFormat("DentalDB.MaterialConfiguration.SelectMaterial.Hint", materialGroup.TeethIDs);
				SetMaterialFilterBox(_newWorkParamsInfo, _newMaterialFilterBox, materialGroup.MaterialShortName);
				NewWorkMaterialList = CreateWorkMaterialList(GetNewWorkType(materialGroup.WorkTypeId), _newMaterialFilterBox, _newMaterialListBox);
				if (_preselectSingleMaterial)
					_newMaterialListBox.SelectedIndex = 0;
				if (_materialGroupController.MaterialGroupList.Count == 1) {
					_buttonOk.Visibility = Visibility.Visible;
					_buttonNext.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Matches the group's WorkTypeId against each work type's ShortName. It returns null when
		/// nothing matches, and CreateWorkMaterialList turns that into an empty list.
		/// </summary>
		private WorkType GetNewWorkType(string oldWorkType)
		{
			foreach (var workType in WorkTypeList) {
				if (workType.ShortName.Equals(oldWorkType))
					return workType;
			}
			return null;
		}

		/// <summary>
		/// If loading the filter fails, a notification is shown and the box is collapsed. With a
		/// material name, the first filter matching it is selected and the selection is left
		/// unchanged when none matches. Without a name, the first filter is selected.
		/// </summary>
		private void SetMaterialFilterBox(WorkParamsInfo workParamsInfo, ComboBox filterBox, string materialName)
		{
			MaterialFilterDefinition materialFilterDefinition = null;
			var filterResult = DentalObjects.Utils.Utils.GetMaterialFilter(workParamsInfo);
			if(!filterResult.Success) {
				SolverenNotification.Show(filterResult.GetErrorMessage(), true);
			} 
			else {
				materialFilterDefinition = filterResult.Result;
			}
			_materialFilterDefinition = materialFilterDefinition;
				
			if (materialFilterDefinition != null)
			{
				var materialFilterList = materialFilterDefinition.MaterialFilterList;
				filterBox.ItemsSource = materialFilterList;
				if(materialName != null) {
					var i = GetMatchNumber(filterBox, materialName);
					if(i >= 0)
						filterBox.SelectedIndex = i;
				}
				else {
					filterBox.SelectedIndex = 0;
				}
			}
			else
			{
				filterBox.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// A lone remaining material is marked for preselection. If filters are defined, the combo
		/// box is switched to the filter that matches it so it is not hidden. If no filter matches
		/// it, it is not preselected.
		/// </summary>
		private ObservableCollection<WorkDefinition> CreateWorkMaterialList(WorkType workType, ComboBox materialFilterBox, ListBox materialListBox)
		{
			ObservableCollection<WorkDefinition> workMaterials = null;
			_preselectSingleMaterial = false;
			if (workType != null && CurrentToothWorkMaterialGroup != null)
			{
				UpdateMaterialFilter();
				var list = workType.UsedMaterials;
				if (CurrentToothWorkMaterialGroup.RestrictToMaterials != null) {
					// Intersect keeps the order of UsedMaterials and drops duplicates as judged by
					// WorkDefinitionEqualityComparer.
					list = list.Intersect(CurrentToothWorkMaterialGroup.RestrictToMaterials, new WorkDefinitionEqualityComparer()).ToList();
				}
				workMaterials = new ObservableCollection<WorkDefinition>(list);
				var preselect = (workMaterials.Count == 1);
				if (preselect)
				{
					int i = -1;
					if (_materialFilterDefinition != null && _materialFilterDefinition.MaterialFilterList != null && _materialFilterDefinition.MaterialFilterList.Any())
					{
						if ((i = GetMatchNumber(materialFilterBox, workMaterials[0].Material.ShortName)) >= 0)
							materialFilterBox.SelectedIndex = i;
						else
							preselect = false;
					}
					// Applied once the list holds the new items (NewWorkMaterialList clears the selection).
					_preselectSingleMaterial = preselect;
				}
			}
			else
				workMaterials = new ObservableCollection<WorkDefinition>();
			return workMaterials;
		}

		/// <summary>
		/// For the custom order, the list from the new work params is preferred, then a
		/// material.sort file in the config directory. If neither exists, the view keeps definition
		/// order.
		/// </summary>
		private void SortMaterialView()
		{
			var view = CollectionViewSource.GetDefaultView(_newMaterialListBox.ItemsSource) as ListCollectionView;
			switch (Config.ApplicationSettings.MaterialSortOrder)
			{
				case MaterialSortOrder.DefinitionTableOrder:
					break;
				case MaterialSortOrder.LongNameAlphabetical:
					view.SortDescriptions.Add(new SortDescription("Material.FullName", ListSortDirection.Ascending));
					break;
				case MaterialSortOrder.CustomSortOrder:
					IComparer comparer = null;
					var list = _newWorkParamsInfo.GetMaterialSortOrder();
					if (list != null)
					{
						comparer = MaterialCustomSort.FromList(list);
					}
					else
					{
						var fileName = Config.ApplicationSettings.ConfigDir + "\\material.sort";
						if (File.Exists(fileName))
						{
							comparer = MaterialCustomSort.FromFile(Config.ApplicationSettings.ConfigDir + "\\material.sort");
						}
					}
					if(comparer != null)
						view.CustomSort = comparer;
					break;
			}
		}

		/// <summary>
		/// Returns a new centered window only when a main window exists and no tool window for this
		/// control type is already open. An existing window is brought to the front and null is
		/// returned instead.
		/// </summary>
		private static Window CreateOrActivateWindow(UserControl userControl, string title)
		{
			var dentalWnd = Application.Current.MainWindow;
			var exWindow = DentalToolWindowBase.BringToolWindowToForegroundIfExistsAndReturn(userControl.GetType(), dentalWnd);
			if (dentalWnd != null && exWindow == null)
			{
				exWindow = new DentalToolWindowBase(dentalWnd, userControl, ConfigBase.Translation[title]) {
					WindowStartupLocation = WindowStartupLocation.CenterScreen
				};
			    VisualTreeConfigurator.Walk(userControl);
				return exWindow;
			}
			return null;
		}

		/// <summary>
		/// Returns false when no window could be created or the modal result is not true. Closing
		/// is driven by the control raising RequestClosing.
		/// </summary>
		public static bool QueryChangeMaterial(DAOFactory daoFactory, WorkParamsInfo oldInfo, WorkParamsInfo newInfo, ToothWorkMaterialGroupController groupController, StringBuilder errorString)
		{
			var toothWorkChangeMaterialControl = new ToothWorkChangeMaterialControl(daoFactory, oldInfo, newInfo, groupController);
			var wnd = CreateOrActivateWindow(toothWorkChangeMaterialControl, ConfigBase.Translation["DentalDB.MaterialConfiguration.SelectMaterial"]);
			if (wnd == null)
				return false;
			toothWorkChangeMaterialControl.RequestClosing += delegate {
				wnd.Close();
			};
			if (wnd.ShowDialog() != true)
				return false;
			errorString.Append(toothWorkChangeMaterialControl.ErrorString);
			return true;
		}

		/// <summary>
		/// Example with three groups: at index 0 the third branch moves to 1; at index 1 (count -
		/// 2) OK replaces Next and it moves to 2; at index 2 (count - 1) the dialog closes with
		/// success. With one group, index 0 closes right away.
		/// </summary>
		private void NextCurrentMaterialGroup()
		{
			if (_currentMaterialGroupIndex == _materialGroupController.MaterialGroupList.Count - 2) {
				_buttonOk.Visibility = Visibility.Visible;
				_buttonNext.Visibility = Visibility.Collapsed;

				CurrentToothWorkMaterialGroup = _materialGroupController.MaterialGroupList.ElementAt(++_currentMaterialGroupIndex);
				CreateMaterialListBoxFromMaterialGroup(CurrentToothWorkMaterialGroup);
				_newMaterialListBox.SelectedIndex = 0;
			}
			else if (_currentMaterialGroupIndex == _materialGroupController.MaterialGroupList.Count - 1) {
				CloseDialog(true);
			}
			else if (_materialGroupController.MaterialGroupList.Count > 1) {
				CurrentToothWorkMaterialGroup = _materialGroupController.MaterialGroupList.ElementAt(++_currentMaterialGroupIndex);
				CreateMaterialListBoxFromMaterialGroup(CurrentToothWorkMaterialGroup);
				_newMaterialListBox.SelectedIndex = 0;
			}
		}


		/// <summary>
		/// A null current group, which happens when the controller has no groups, closes the dialog
		/// with success without storing anything.
		/// </summary>
		private void ChangeMaterialStep()
		{
			if (CurrentToothWorkMaterialGroup != null)
			{
				var newMaterial = _newMaterialListBox.SelectedItem as WorkDefinition;

				CurrentToothWorkMaterialGroup.WorkDefinitionToUse = newMaterial;
				NextCurrentMaterialGroup();
			}
			else
				CloseDialog(true);
		}
		
		

		/// <summary>
		/// The result is stored before RequestClosing is raised so that DialogResult is already set
		/// when the window closes.
		/// </summary>
		private void CloseDialog(bool success)
		{
			_dialogResult = success;
			OnRequestClosing();
		}

		/// <summary>
		/// Closing is confirmed only when the user picks the first option, "Close", which has index
		/// 0.
		/// </summary>
		public bool ConfirmClosing() {
			return 0 == MultiMessageBox.Show("DentalDB.MaterialConfiguration.AbortMaterialConfigurationSwitch", 
				new[] { "DentalDB.MaterialConfiguration.AbortMaterialConfigurationSwitch.Close", "DentalDB.MaterialConfiguration.AbortMaterialConfigurationSwitch.Continue" });
		}

		protected virtual void OnRequestClosing()
		{
			var handler = RequestClosing;
			if (handler != null) 
				handler(this);
		}

		public event RequestClosingEvent RequestClosing;
		private bool _dialogResult;
		/// <summary>
		/// Never null; it is false until CloseDialog(true) runs.
		/// </summary>
		public bool? DialogResult
		{
			get { return _dialogResult; }
		}
	}
}
