/*
 * Lets the user pick a practice of a laboratory from a list box, optionally narrowed to one
 * enforced practice name, and create or edit practices inline. The constructor copies the lab's
 * practices into the PracticeList dependency property, and once content is rendered the list box's
 * default view gets FilterCallback as its filter. The New and Edit buttons put a fresh
 * PracticeDetails editor into column 1 of gridMain and disable the list. Saving, or a cancel the
 * editor allows, removes the editor and re-enables the list, and saving also adds the controller's
 * new practices to PracticeList. Submit closes with DialogResult true, and the caller then reads
 * SelectedPractice.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DentalConfig;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Controllers;
using DentalDB.DataAccess.Model;

namespace DentalDB.Views
{
	/// <summary>
	/// Interaction logic for PracticeSelectionWindow.xaml
	/// </summary>
	public partial class PracticeSelectionWindow
	{
		private Laboratory Lab;
		private string _enforcedPracticeName;
		private string _adviceKeyword;
		/// <summary>
		/// The inline editor now in gridMain, or null when none is shown; showing, saving and
		/// cancelling keep it matched with gridMain's children.
		/// </summary>
		private PracticeDetails pdPracticeDetails;

		public PracticeSelectionWindow()
		{
			InitializeComponent();
			DataContext = this;

			Title = ConfigBase.Translation["ScanImport01.SelectPractice.Header"];
			ContentRendered += PracticeSelectionWindow_ContentRendered;
		}

		/// <summary>
		/// Filter predicate for the list box view; true keeps the item visible. Example: with
		/// enforced name "A", a practice named "B" is hidden.
		/// </summary>
		private bool FilterCallback(object item)
		{
			Practice practice = (Practice)item;

			// The entry "not assigned" should never be displayed in
			// the view.
			if (practice.PracticeId == int.MaxValue)
				return false;

			// Shows only one practice if the name is enforced
			if (_enforcedPracticeName!=null)
			{
				// String != compares ordinally and case-sensitively, so "a" does not match "A".
				if (practice == null || _enforcedPracticeName != practice.PracticeName)
					return false;
				return true;

			}

			
			return true;
			
		}

		/// <summary>
		/// Model pointer
		/// </summary>
		private LabModel Model { get; set; }

		public string AdviceKeyword
		{
			get{return _adviceKeyword;}
			// Null or empty clears and collapses the advice box; any other value is looked up as a
			// translation key and shown.
			set
			{
				_adviceKeyword = value;
				if (string.IsNullOrEmpty(_adviceKeyword))
				{
					tbAdvice.Text = null;
					gbAdvice.Visibility = Visibility.Collapsed;
				}
				else
                {

					tbAdvice.Text = ConfigBase.Translation[_adviceKeyword];
					gbAdvice.Visibility = Visibility.Visible;
				}
			}


		}

		/// <summary>
		/// Chains to the parameterless constructor for InitializeComponent and the render handler;
		/// sets the advice text directly without changing gbAdvice visibility.
		/// </summary>
		public PracticeSelectionWindow(Laboratory lab, LabModel model, string enforcedPracticeName,string userAdvice)
			: this()
		{
			Model = model;
			Lab = lab;
			_enforcedPracticeName = enforcedPracticeName;

			if (userAdvice == null)
            {
				userAdvice = "NonUniquePractice";
            }
			tbAdvice.Text = ConfigBase.Translation[userAdvice];



			// the practice contoller must be initialized
			PracticeController = new PracticeController(lab, Model);


			// The ObservableCollection constructor copies the items, so adding to PracticeList
			// leaves lab.PracticeList unchanged.
			PracticeList = new ObservableCollection<Practice>(lab.PracticeList);
		}

		public static readonly DependencyProperty PracticeListProperty
			= DependencyProperty.Register("PracticeList", typeof(ObservableCollection<Practice>), typeof(PracticeSelectionWindow));
		/// <summary>
		/// List of Practices which shall be presented to the users for selection and edit
		/// </summary>
		public ObservableCollection<Practice> PracticeList
		{
			get { return (ObservableCollection<Practice>) GetValue(PracticeListProperty); }
			set { SetValue(PracticeListProperty,value); }
		}

		/// <summary>
		/// non NULL, if a user has selected a practice
		/// </summary>
		public Practice SelectedPractice
		{
			get
			{


				// Null when nothing is selected or the selected item is not a Practice.
				return lbPracticeId.SelectedItem as Practice;
			}
		}

		/// <summary>
		/// mandatory to use AddPractice functionality of PracticeDetails
		/// </summary>
		private PracticeController PracticeController { get; set; }


		void PracticeSelectionWindow_ContentRendered(object sender, System.EventArgs e)
		{
			// Runs after rendering, when the list box is bound; if no view is returned, the list
			// stays unfiltered.
			ICollectionView itemList = CollectionViewSource.GetDefaultView(lbPracticeId.ItemsSource);
			if (itemList != null)
			{
				itemList.Filter = FilterCallback;
			}
			VisualTreeConfigurator.Walk(this);
		}

		private void bSubmit_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		private void bNewEntry_Click(object sender, RoutedEventArgs e)
		{
			// If the naame is enforced, create a practice to start with
			Practice practice = null;

			// With an enforced name the editor opens on a new practice already carrying that name;
			// otherwise null becomes the controller's current practice.
			if (!string.IsNullOrEmpty(_enforcedPracticeName))
			{
				practice = new Practice();
				practice.AllowedImportedIds = new System.Collections.Generic.List<string>() { "foo" };
				practice.PracticeName = _enforcedPracticeName;
			}
			
			ShowPracticeDetailsControl(practice);
		}

		private void bEdit_Click(object sender, RoutedEventArgs e)
		{
			// With no selection this passes null, like New without an enforced name.
			ShowPracticeDetailsControl(lbPracticeId.SelectedItem as Practice);
		}



		private void ShowPracticeDetailsControl(Practice practice)
		{

			// Removes the previous editor so only one occupies column 1.
			if (pdPracticeDetails != null)
			{
				gridMain.Children.Remove(pdPracticeDetails);
			}

			pdPracticeDetails = new PracticeDetails { Controller = PracticeController };
			gridMain.Children.Add(pdPracticeDetails);
			Grid.SetColumn(pdPracticeDetails, 1);

			pdPracticeDetails.DataContext = PracticeController;
			pdPracticeDetails.Visibility = Visibility.Visible;

			PracticeController.CurrentPractice = practice;
			pdPracticeDetails.MinWidth = 300;

			pdPracticeDetails.SaveButtonClicked += pdPracticeDetails_SaveButtonClicked;
			// The list stays disabled while editing so the selection cannot change under the
			// editor.
			lbPracticeId.IsEnabled = false;
			// Cancel new edit with this button in edit mode
			pdPracticeDetails.NewEntryButtonVisible = true;
			VisualTreeConfigurator.Walk(pdPracticeDetails);

			// set appropriate buttons enabled
			editButtonContainer.Visibility = Visibility.Hidden;
			bCancelLabEdit.Visibility = Visibility.Visible;
		}

		void pdPracticeDetails_SaveButtonClicked()
		{
			lbPracticeId.IsEnabled = true;
			gridMain.Children.Remove(pdPracticeDetails);
			pdPracticeDetails = null;
			editButtonContainer.Visibility = Visibility.Visible;
			bCancelLabEdit.Visibility = Visibility.Hidden;

			// Add newly created practices to list
			foreach (Practice practice in PracticeController.PracticeList)
			{
				// Contains uses equality, so practices already listed are not added twice and only
				// new ones from the controller appear.
				if (!PracticeList.Contains(practice))
					PracticeList.Add(practice);
			}
			// Walked again because newly added items may need configuring.
			VisualTreeConfigurator.Walk(this);

			
		}

		private void bCancelLabEdit_Click(object sender, RoutedEventArgs e)
		{
			// If TryClose refuses, the editor stays and the list remains disabled.
			if (pdPracticeDetails.TryClose())
			{
				bCancelLabEdit.Visibility = Visibility.Hidden;
				editButtonContainer.Visibility = Visibility.Visible;
				lbPracticeId.IsEnabled = true;
				gridMain.Children.Remove(pdPracticeDetails);
				pdPracticeDetails = null;
			}
		}
	}
}
