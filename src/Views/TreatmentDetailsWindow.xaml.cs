/*
 * Shows the details of one treatment in its own window and routes the treatment commands back to
 * the list view that opened it. Assigning TreatmentDescription pushes its folder and project id
 * into the embedded preview control, loads the saved PNG preview if one exists, and raises
 * PropertyChanged. The window is its own DataContext, so XAML bindings read TreatmentDescription
 * from it. The constructor swaps in its own command bindings, and each handler forwards to the
 * TreatmentListView passed in.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using DentalDB.TreatmentPreview;
using DentalConfig;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DentalObjects;


namespace DentalDB.Views
{
    /// <summary>
    /// Interaction logic for TreatmentDetailsWindow.xaml
    /// </summary>
    public partial class TreatmentDetailsWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// List view that owns the command logic; when it is null, every forwarding handler below
        /// does nothing.
        /// </summary>
        private TreatmentListView _treatmentListView;

        private TreatmentDescription _treatmentDescription;
        public TreatmentDescription TreatmentDescription
        {
            get
            {
                return _treatmentDescription;
            }
            // Assigning null clears both the preview control's path info and the image, so the
            // window can be blanked by setting this property to null.
            set
            {
                _treatmentDescription = value;
                if (_treatmentDescription == null)
                {
                    previewControl.SetTreatmentPathInfo(null,null);
                }
                else
                {
                    previewControl.SetTreatmentPathInfo(_treatmentDescription.FullPath, _treatmentDescription.GetProjectId());
                }
                ShowPreviewImage(_treatmentDescription);
                this.OnPropertyChanged("TreatmentDescription");
            }
        }



        /// <summary>
        /// Shows the tooth chart picture the editor saves beside the project file (none if missing).
        /// </summary>
        private void ShowPreviewImage(TreatmentDescription description)
        {
            // Cleared first so a null description or a missing file leaves no image from the
            // previous treatment.
            imageTreatmentPreview.Source = null;
            if (description == null)
            {
                return;
            }
            // Builds "<FullPath>/<projectId><TreatmentPreviewPostfix>.png"; for project id P7 the
            // file name is P7 followed by the configured postfix and ".png".
            string file = System.IO.Path.Combine(description.FullPath, description.GetProjectId() + Config.ApplicationSettings.TreatmentPreviewPostfix + ".png");
            if (System.IO.File.Exists(file))
            {
                var image = new System.Windows.Media.Imaging.BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole file during EndInit, so the image does not hold the file
                // open after loading.
                image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                image.UriSource = new System.Uri(file);
                image.EndInit();
                imageTreatmentPreview.Source = image;
            }
        }

        public TreatmentDetailsWindow(TreatmentListView tlw)
        {
            // InitializeComponent must run first, because the lines below use previewControl,
            // which the XAML creates.
            this.InitializeComponent();
            this._treatmentListView = tlw;
           
            VisualTreeConfigurator.Walk(this);
            this.DataContext = this;
            previewControl.ShowWatchDogOnly = true;
            previewControl.ShowExplorerButton = false;

            // Clearing first means only the four bindings added here handle these commands in this
            // window.
            this.CommandBindings.Clear();
            this.CommandBindings.Add(new CommandBinding(
            Commands.RestoreTreatment,ExecuteRestoreTreatment,CanExecuteRestoreTreatment));
            this.CommandBindings.Add(new CommandBinding(
            Commands.HideTreatment, ExecuteHideTreatment, CanExecuteHideTreatment));
            this.CommandBindings.Add(new CommandBinding(
            Commands.DeleteTreatment, ExecuteDeleteTreatment, CanExecuteDeleteTreatment));
            this.CommandBindings.Add(new CommandBinding(
            Commands.OpenInExplorerTreatment, ExecuteOpenInExplorer, CanExecuteOpenInExplorer));
            this.Loaded += new RoutedEventHandler(TreatmentDetailsWindow_Loaded);
        }

        /// <summary>
        /// The preview control's button text and messages are set once the window has loaded, after
        /// the constructor has finished.
        /// </summary>
        void TreatmentDetailsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            previewControl.ShowInExplorerButtonText = ConfigBase.Translation["ShowInExplorer"];
            previewControl.NoSelectionMessage = "";
            previewControl.PathDoesntExistMessage = "";
        }


        /* IMPLEMENTATION INotifyPropertyChanged */
        protected void OnPropertyChanged(string name)
        {
            // With no subscribers the event is null, so it is checked before raising.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void CloseIcon_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            Close();
        }


		/// <summary>
		/// Passes this window as the sender, so the list view sees the details window as the
		/// command source; ExecuteOpenInExplorer instead passes the original sender.
		/// </summary>
		internal void ExecuteRestoreTreatment(object sender, ExecutedRoutedEventArgs e)
		{

			if (_treatmentListView != null)
			{
				_treatmentListView.ExecuteRestoreTreatment(this, e);
			}
		}
		/// <summary>
		/// With no list view, e.CanExecute keeps its default of false, so the command stays
		/// disabled.
		/// </summary>
		internal void CanExecuteRestoreTreatment(object sender, CanExecuteRoutedEventArgs e)
		{

			if (_treatmentListView != null)
			{
				_treatmentListView.CanExecuteRestoreTreatment(this, e);
			}

		}

		internal void ExecuteHideTreatment(object sender, ExecutedRoutedEventArgs e)
		{

			if (_treatmentListView != null)
			{
				_treatmentListView.ExecuteHideTreatment(this, e);
			}

		}
		internal void CanExecuteHideTreatment(object sender, CanExecuteRoutedEventArgs e)
		{

			if (_treatmentListView != null)
			{
				_treatmentListView.CanExecuteHideTreatment(this, e);
			}

		}


		internal void ExecuteDeleteTreatment(object sender, ExecutedRoutedEventArgs e)
		{

			if (_treatmentListView != null)
			{
				_treatmentListView.ExecuteDeleteTreatment(this, e);
			}

		}
		internal void CanExecuteDeleteTreatment(object sender, CanExecuteRoutedEventArgs e)
		{

			if (_treatmentListView != null)
			{
				_treatmentListView.CanExecuteDeleteTreatment(this, e);
			}
		}

		/// <summary>
		/// Forwards the original sender and event args unchanged to the list view's own click
		/// handler.
		/// </summary>
		private void bLoadTreatment_Click(object sender, RoutedEventArgs e)
		{
			if (_treatmentListView != null)
			{
				_treatmentListView.bLoadTreatment_Click(sender, e);
			}
		}

		internal void ExecuteOpenInExplorer(object sender, ExecutedRoutedEventArgs e)
		{
			if (_treatmentListView != null)
			{
				_treatmentListView.ExecuteOpenInExplorer(sender, e);
			}
		}

		/// <summary>
		/// Like the other CanExecute handlers, this leaves the command disabled when there is no
		/// list view.
		/// </summary>
		internal void CanExecuteOpenInExplorer(object sender, CanExecuteRoutedEventArgs e)
		{
			if (_treatmentListView != null)
			{
				_treatmentListView.CanExecuteOpenInExplorer(sender, e);
			}
		}
    }
}
