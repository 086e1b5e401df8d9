/*
 * A dialog window that hosts the practice details control to create a single practice. The second
 * constructor gives a laboratory and a new practice to the shared controller. The practice carries
 * the given name and the configured default language, and the window binds to the controller. When
 * the embedded control reports a save, the window closes and the dialog result is true. Any other
 * close gives false.
 */
using DentalDB.DataAccess.Model;
using DentalDB.DentalObjects.Controllers;
using System;
using System.Windows;
using System.Windows.Media;
using DentalConfig;

namespace DentalDB.Views
{
    /// <summary>
    /// Interaction logic for CreatePractice.xaml
    /// </summary>
    public partial class CreatePractice : Window
    {
        /// <summary>
        /// Set only by the save handler. Window_Closing turns it into the dialog result.
        /// </summary>
        private bool practiceCreated = false;
        private string _adviceKeyword;
        public CreatePractice()
        {
            InitializeComponent();
            VisualTreeConfigurator.Walk(this);
            this.Title = ConfigBase.Translation[this.Title];
        }

        public CreatePractice(Laboratory lab, string practiceName, PracticeController controller, string adviceKeyword)
            : this()
        {
            // The control gets the controller first, so its handlers are attached before
            // CurrentPractice is replaced below.
            this.practiceDetails.Controller = controller;
            this._adviceKeyword = adviceKeyword;

            controller.CurrentLab = lab;
            controller.CurrentPractice = new Practice() { PracticeName = practiceName, PracticeLanguage = Config.ApplicationSettings.ScanImport01_DefaultLanguage };
            DataContext = controller;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            practiceDetails.SaveButtonClicked += new PracticeDetails.SaveButtonClickedHandler(practiceDetails_SaveButtonClicked);
            // A null keyword leaves the advice empty; any other keyword is looked up in the
            // translation table.
            tbAdvice.Text = _adviceKeyword == null ? "" : ConfigBase.Translation[_adviceKeyword];
            // Hack: Es wird keine Bibliothek geladen
            if(Application.Current.Resources != null
                && 	0 < Application.Current.Resources.MergedDictionaries.Count
                && Application.Current.Resources.MergedDictionaries[0].Contains("adviceColor"))
            {
                // The colour comes from the first merged dictionary, and only when that dictionary
                // defines adviceColor.
                tbAdvice.Background = new SolidColorBrush((Color)Application.Current.Resources.MergedDictionaries[0]["adviceColor"]);
            }
        }

        private void practiceDetails_SaveButtonClicked()
        {
            practiceCreated = true;
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A close with no prior successful save yields false.
            DialogResult = practiceCreated;
        }
    }


}
