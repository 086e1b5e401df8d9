/*
 * Edits the upload folder and the project-directory checkbox of a NetworkCopyingButton held as the
 * CurrentValue of a Setting. Assigning NetworkCopyingSetting loads the button and fills the
 * CurrentDirectory property and the checkbox. ignoreCheckBoxChecked stays set while this happens,
 * so loading does not count as a user edit. Later edits, from the folder dialog or the checkbox,
 * are written straight into the button. They also mark the setting as modified by the user and
 * clear its removal mark.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DentalConfigControl;
using DentalConfig;

namespace DentalDB.Views.Settings
{
   /// <summary>
   /// Interaction logic for NetworkCopyingSettingsEditor.xaml
   /// </summary>
   public partial class NetworkCopyingSettingsEditor : UserControl, INoLabelSetting
   {
      /// <summary>
      /// The setting being edited; it is null until one is assigned.
      /// </summary>
      Setting _networkCopyingSetting;

      /// <summary>
      /// The button taken from the setting's CurrentValue; it is null when there is no setting or
      /// the value is not a NetworkCopyingButton.
      /// </summary>
      NetworkCopyingButton _button2Edit;

      public static readonly DependencyProperty CurrentDirectoryProperty = DependencyProperty.Register("CurrentDirectory", typeof(string), typeof(NetworkCopyingSettingsEditor));

      public NetworkCopyingSettingsEditor()
      {
         InitializeComponent();

         this.DataContext = this;

         VisualTreeConfigurator.Walk(this);
      }

      /// <summary>
      /// The getter reads from the button, not the dependency property: it returns "" when there is
      /// no button or IsUploadPathValid is false.
      /// </summary>
      public string CurrentDirectory
      {
         get
         {
            if (_button2Edit == null)
               return "";

            if (_button2Edit.IsUploadPathValid())
               return _button2Edit.UploadPath;

            return "";
         }
         // The dependency property is always updated. The button and the setting flags change only
         // when a button is loaded.
         set
         {
            SetValue(CurrentDirectoryProperty, value);

            if (_button2Edit != null)
            {
               _button2Edit.UploadPath = value;
               // Any edit keeps the setting in the user settings and records that the user changed
               // it.
               NetworkCopyingSetting.MarkForRemovalFromUserSettings = false;
               NetworkCopyingSetting.WasModifiedByUser = true;
            }
         }
      }

      public Setting NetworkCopyingSetting
      {
         get
         {
            return _networkCopyingSetting;
         }
         set
         {
            _networkCopyingSetting = value;

            if (_networkCopyingSetting == null)
            {
               _button2Edit = null;
               SetValue(CurrentDirectoryProperty, "");
               cbAddProjectDirectoryToNetworkPath.IsChecked = false;
            }
            else
            {
               // Stops CheckBox_Checked from treating the programmatic IsChecked changes below as
               // user input. The finally block clears the flag even if loading throws.
               ignoreCheckBoxChecked = true;
               try
               {
                  _button2Edit = _networkCopyingSetting.CurrentValue as NetworkCopyingButton;

                  if (_button2Edit != null && _button2Edit.IsUploadPathValid())
                  {
                     SetValue(CurrentDirectoryProperty, _button2Edit.UploadPath);
                     // The checkbox shows the inverse of RemoveProjectDirectoryFromNetworkPath; a
                     // path that is missing or not valid shows it unchecked.
                     cbAddProjectDirectoryToNetworkPath.IsChecked = !_button2Edit.RemoveProjectDirectoryFromNetworkPath;
                  }
                  else
                  {
                     SetValue(CurrentDirectoryProperty, "");
                     cbAddProjectDirectoryToNetworkPath.IsChecked = false;
                  }
               }
               finally
               {
                  ignoreCheckBoxChecked = false;
               }
            }
         }
      }

      public NetworkCopyingButton NetworkCopyingButton
      {
         get
         {
            return _button2Edit;
         }
         private set
         {
            _button2Edit = value;

            // A null button shows the checkbox unchecked.
            cbAddProjectDirectoryToNetworkPath.IsChecked = _button2Edit != null ? !_button2Edit.RemoveProjectDirectoryFromNetworkPath : false;
         }
      }


      public string Description
      {
         get;
         set;
      }


      /// <summary>
      /// Holding Ctrl+D while clicking first stores the literal "%d" as the directory. The folder
      /// dialog still opens afterwards, and if it is cancelled "%d" stays.
      /// </summary>
      private void bSelectNewPath_Click(object sender, RoutedEventArgs e)
      {
         if( Keyboard.Modifiers == ModifierKeys.Control && Keyboard.IsKeyDown(Key.D) )
         {
            CurrentDirectory = "%d";
         }

         var dialog = new System.Windows.Forms.FolderBrowserDialog();
         dialog.RootFolder = Environment.SpecialFolder.MyComputer;
         dialog.Description = Description;
         

         // The dialog starts at the current folder only when the getter returns a non-empty, valid
         // path.
         if (!string.IsNullOrEmpty(CurrentDirectory))
         {
            dialog.SelectedPath = CurrentDirectory;
         }

         if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
         {
            CurrentDirectory = dialog.SelectedPath;
         }

      }

      /// <summary>
      /// True only while NetworkCopyingSetting loads values into the controls.
      /// </summary>
      private bool ignoreCheckBoxChecked = false;

      private void CheckBox_Checked(object sender, RoutedEventArgs e)
      {
         if (_button2Edit != null && !ignoreCheckBoxChecked)
         {
            // The button stores the inverse of the checkbox, and a null IsChecked counts as
            // unchecked, so RemoveProjectDirectoryFromNetworkPath becomes true.
            _button2Edit.RemoveProjectDirectoryFromNetworkPath = !cbAddProjectDirectoryToNetworkPath.IsChecked.GetValueOrDefault();
            NetworkCopyingSetting.MarkForRemovalFromUserSettings = false;
            NetworkCopyingSetting.WasModifiedByUser = true;
         }
      }



   }
}
