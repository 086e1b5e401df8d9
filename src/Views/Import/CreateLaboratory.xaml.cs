/*
 * A modal window wraps a laboratory details control so that a laboratory with a preset id can be
 * created. The two-argument constructor stores the id and gives the controller to the control and
 * to the window's data context. On load, the id is passed to the control and its save event is
 * subscribed. A save sets the flag and closes the window, and closing copies the flag into
 * DialogResult, so ShowDialog returns true only after a save.
 */
using System;
using System.ComponentModel;
using DentalDB.Controllers;
using DentalConfig;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace DentalDB.Views.Import
{ 
    public partial class CreateLaboratory
    {
        private bool labCreated = false;
        /// <summary>
        /// Stays -1 when the parameterless constructor is used alone; that value is then passed to
        /// the control on load.
        /// </summary>
        private int LabId = -1;

        public CreateLaboratory()
        {
		    InitializeComponent();
            VisualTreeConfigurator.Walk(this);
            // The title set in XAML serves as the translation key and is replaced by its
            // translation.
            Title = ConfigBase.Translation[Title];
        }
        public CreateLaboratory(int labId, LaboratoryController controller)
            : this()
        {
            LabId = labId;
            labDetails.Controller = controller;
            DataContext = controller;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            labDetails.SetLabId(LabId);
            labDetails.SaveButtonClicked += new SaveButtonClickedHandler(labDetails_SaveButtonClicked);
            tbAdvice.Text = ConfigBase.Translation["DentalDB.Import.AddLabFirst"];

            if (Application.Current.Resources != null && Application.Current.Resources.MergedDictionaries.Count > 0 &&
                Application.Current.Resources.MergedDictionaries[0].Contains("adviceColor"))
            {
                tbAdvice.Background = new SolidColorBrush((Color)Application.Current.Resources.MergedDictionaries[0]["adviceColor"]);
            }
        }

        private void labDetails_SaveButtonClicked()
        {
            labCreated = true;
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.DialogResult = labCreated;
        }
    }

}
