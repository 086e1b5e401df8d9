/*
 * Lets the user pick a material subfolder of the external nesting queue directory. The caller can
 * set ProjectPrefix before showing the window and reads SelectedMaterial after it closes.
 * SelectedMaterial keeps its earlier value, null by default, unless OK is used.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DentalConfig;

namespace DentalDB.Views
{
    /// <summary>
    /// Interaction logic for MaterialQueueDirSelection.xaml
    /// </summary>

    public partial class MaterialQueueDirSelection : Window
    {
        public string ProjectPrefix;
        public string SelectedMaterial;

        public MaterialQueueDirSelection()
        {
            InitializeComponent();

            
        }

        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // OK is enabled only while an item is selected, which is what lets buttonOK_Click cast
            // SelectedItem without a check.
            if (listBox1.SelectedItem == null)
                buttonOK.IsEnabled = false;
            else
                buttonOK.IsEnabled = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DentalConfig.VisualTreeConfigurator.Walk(this);

            if (Directory.Exists(Config.ApplicationSettings.ExternalNestingQueueDir))
            {
                foreach (string matDir in Directory.GetDirectories(Config.ApplicationSettings.ExternalNestingQueueDir, "*.*"))
                {
                    // With no prefix every material folder is listed. Otherwise a folder is listed
                    // only if it holds at least one file whose name starts with the prefix.
                    if ((ProjectPrefix == null) || (Directory.GetFiles(matDir, ProjectPrefix + "*.*").Length > 0))
                    {
                        ListBoxItem item = new ListBoxItem();
                        // The visible text is the translation of the folder name plus
                        // ".MaterialDescription". The full path is kept in Tag for buttonOK_Click.
                        item.Content = DentalConfig.ConfigBase.Translation[Path.GetFileName(matDir) + ".MaterialDescription"];
                        item.Tag = matDir;
                        listBox1.Items.Add(item);
                    }
                }

                if (listBox1.Items.Count == 0)
                {
                    DentalGUIHelper.SolverenNotification.Show("NoDesignsFromThisProjectQueuedForProduction", "NothingToProduce", MessageBoxImage.Hand, true);
                    Close();
                }

                // When exactly one folder qualifies, it is selected and confirmed at once, so the
                // window closes without user input.
                if (listBox1.Items.Count == 1)
                {
                    listBox1.SelectedIndex = 0;
                    buttonOK_Click(null, null);
                }
            }
            else
            {
                string msg = "The specified queue directory '{0}' does not exist.";
                ConfigBase.Translation.TryTranslate("QueueDirNotExist", ref msg);
                DentalConfig.SolverenMessageBox.Show(String.Format(msg, Config.ApplicationSettings.ExternalNestingQueueDir));
            }

            // The current title is used as a translation key, so it is translated after the list
            // handling.
            this.Title = ConfigBase.Translation[this.Title];
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
                

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            SelectedMaterial = (string)((ListBoxItem)listBox1.SelectedItem).Tag;
            Close();
        }
    }
}
