/*
 * Lets the user pick the executable of a start button through a file dialog. A caller supplies a
 * list of buttons, and only the first one is edited. The chosen path is written into that button's
 * ExecPath, and the related setting is flagged as a user change to keep. ShowPath mirrors the path
 * into both a dependency property and a label so the two stay in step.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace DentalDB.Views.Settings
{
    /// <summary>
    /// Interaction logic for StartButtonEditor.xaml
    /// </summary>
    public partial class StartButtonEditor : UserControl
    {
        public static readonly DependencyProperty CurrentDirectoryProperty =
            DependencyProperty.Register("CurrentDirectory", typeof(string), typeof(StartButtonEditor));

        private DentalConfigControl.Setting _startButtonSetting;
        private StartButton _button2Edit;
        private IList<StartButton> _editableButtonList;


        public StartButtonEditor()
        {
            InitializeComponent();
            // XAML bindings resolve against this control's own properties, such as
            // CurrentDirectory.
            this.DataContext = this;
            // Runs after InitializeComponent so the visual tree it walks already exists.
            DentalConfig.VisualTreeConfigurator.Walk(this);
        }


        /// <summary>
        /// The executable of the edited button. Setting it shows it and stores it in the button,
        /// which marks the setting as a kept user change.
        /// </summary>
        public string CurrentDirectory
        {
            get
            {
                // Returns an empty string instead of null when there is no button or no path, so
                // bSelectNewPath_Click can test it with IsNullOrEmpty.
                return _button2Edit != null ? _button2Edit.ExecPath.Path ?? "" : "";
            }
            set
            {
                // The display updates even without a button, but nothing is stored in that case.
                ShowPath(value);
                if (_button2Edit != null)
                {
                    _button2Edit.ExecPath.Path = value;
                    // StartButtonSetting must already be assigned whenever a button is present,
                    // since it is used here without a null check.
                    _startButtonSetting.MarkForRemovalFromUserSettings = false;
                    _startButtonSetting.WasModifiedByUser = true;
                }
            }
        }

        private void ShowPath(string path)
        {
            SetValue(CurrentDirectoryProperty, path);
            lCurrentPath.Text = path;
        }
        public DentalConfigControl.Setting StartButtonSetting
        {
            get { return _startButtonSetting; }
            set { _startButtonSetting = value; }
        }
        public IList<StartButton> EditableButtonList
        {
            get { return _editableButtonList; }
            set
            {
                _editableButtonList = value;
                if(_editableButtonList!=null && _editableButtonList.Count>0)
                {
                    _button2Edit = _editableButtonList[0];
                }
                else
                {
                    _button2Edit = null;
                }
                // Refreshes the display from the new button; a null or empty list shows an empty
                // path.
                ShowPath(CurrentDirectory);
            }
        }

        public string Description { get; set; }

        private void bSelectNewPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Filter = "|*.exe";
            if (!string.IsNullOrEmpty(this.CurrentDirectory))
            {
                // Preselects the folder only if the current path's directory still exists;
                // otherwise the dialog opens at its default location.
                string path = System.IO.Path.GetDirectoryName(this.CurrentDirectory);
                if (System.IO.Directory.Exists(path))
                {
                    dialog.InitialDirectory = path;
                    dialog.FileName = this.CurrentDirectory;
                }
            }
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Assigns through the setter so the button and the setting flags are updated too.
                this.CurrentDirectory = dialog.FileName;
            }
        }
    }
}
