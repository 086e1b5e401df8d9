/*
 * Hosts the treatment list view bound to a TreatmentController and shows a wait cursor and a
 * "Loading..." title until that list view has loaded. The constructor saves the XAML title and
 * hooks the list view's Loaded event. The Loaded handler puts back the translated title and clears
 * the cursor. Closing the window unhooks that handler and drops the list view reference.
 */
using System.Windows;
using DentalConfig;
using DentalDB.Controllers;
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Diagnostics.Contracts;
using DentalDB.DataAccess.Model.Treatment;
using DentalConfigControl;


namespace DentalDB.Views
{
	/// <summary>
	/// Interaction logic for TreatmentWindow.xaml
	/// </summary>
	public partial class TreatmentWindow : Window
	{
		private TreatmentController _controller;
		private string _origWindowTitle = "";


		public TreatmentWindow(TreatmentController controller)
		{
			//#00020672: maximized window is placed on secondary monitor when windows remembers its last position on that monitor
			DentalGUIHelper.MaximizeBehavior.Attach(this);

			//  #00025316: Improve waiting mouse cursor: Not visible on startup
			Mouse.OverrideCursor = Cursors.Wait;
			_controller = controller;

			InitializeComponent();

			// Configure the window
			VisualTreeConfigurator.Walk(this);
			// The title from XAML is kept as a translation key, which uiTreatmentListView_Loaded
			// later looks up in ConfigBase.Translation.
			_origWindowTitle = this.Title;
			this.Title = "Loading...";


			this.uiTreatmentListView.Controller = _controller;
			this.uiTreatmentListView.Loaded += new System.Windows.RoutedEventHandler(this.uiTreatmentListView_Loaded);
			this.SourceInitialized += (object sender, EventArgs e) =>
				{
					// Maximize the window (#00000959)
					this.WindowState = System.Windows.WindowState.Maximized;
				};
			DataContext = _controller;
		}

		#region 00008724

		internal void NotifyPurgeImpossible(string message)
		{
			DentalConfig.SolverenMessageBox.Show(message);
		}

		#endregion

		#region Event handlers

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{

		}

		#region 00008724
		private void uiTreatmentListView_Loaded(object sender, RoutedEventArgs e)
		{
			this.Title = ConfigBase.Translation[this._origWindowTitle];
			// Clearing the override lets each element's own cursor show again; without this step
			// the wait cursor set in the constructor would stay for the whole session.
			Mouse.OverrideCursor = null;
		}
		#endregion

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			uiTreatmentListView.Loaded -= new System.Windows.RoutedEventHandler(this.uiTreatmentListView_Loaded);
			uiTreatmentListView = null;
		}

		#endregion
	}
}
