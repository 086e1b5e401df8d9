using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DentalDB.TreatmentPreview
{
    /// <summary>
    /// Previews an order's data folder: the status indicators of its watchdog, the files of the
    /// folder (unless <see cref="ShowWatchDogOnly"/>) and a button that opens it in Explorer.
    /// </summary>
    public partial class TreatmentPreviewControl : UserControl
    {
        private string _path;
        private bool _showWatchDogOnly;
        private string _noSelectionMessage;
        private string _pathDoesntExistMessage;

        public TreatmentPreviewControl()
        {
            InitializeComponent();
            Refresh();
        }

        public bool ShowWatchDogOnly
        {
            get { return _showWatchDogOnly; }
            set { _showWatchDogOnly = value; Refresh(); }
        }

        public bool ShowExplorerButton
        {
            get { return bShowInExplorer.Visibility == Visibility.Visible; }
            set { bShowInExplorer.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string ShowInExplorerButtonText
        {
            get { return bShowInExplorer.Content as string; }
            set { bShowInExplorer.Content = value; }
        }

        /// <summary>
        /// Shown when no folder is set.
        /// </summary>
        public string NoSelectionMessage
        {
            get { return _noSelectionMessage; }
            set { _noSelectionMessage = value; Refresh(); }
        }

        /// <summary>
        /// Shown when the folder does not exist.
        /// </summary>
        public string PathDoesntExistMessage
        {
            get { return _pathDoesntExistMessage; }
            set { _pathDoesntExistMessage = value; Refresh(); }
        }

        /// <summary>
        /// Points the preview at an order's folder and project id (both null: nothing selected).
        /// </summary>
        public void SetTreatmentPathInfo(string path, string projectId)
        {
            _path = path;
            watchDog.ProjectName = projectId;
            watchDog.Path = path;
            Refresh();
        }

        private void Refresh()
        {
            bool exists = !string.IsNullOrEmpty(_path) && Directory.Exists(_path);
            tbMessage.Text = string.IsNullOrEmpty(_path) ? _noSelectionMessage : (exists ? null : _pathDoesntExistMessage);
            tbMessage.Visibility = string.IsNullOrEmpty(tbMessage.Text) ? Visibility.Collapsed : Visibility.Visible;
            lbFiles.Visibility = _showWatchDogOnly ? Visibility.Collapsed : Visibility.Visible;
            lbFiles.ItemsSource = exists && !_showWatchDogOnly
                ? Directory.GetFiles(_path, "*", SearchOption.AllDirectories).Select(f => f.Substring(_path.Length).TrimStart('\\', '/')).ToList()
                : null;
            bShowInExplorer.IsEnabled = exists;
        }

        private void bShowInExplorer_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(_path))
            {
                Process.Start(_path);
            }
        }
    }
}
