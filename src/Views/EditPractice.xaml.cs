/*
 * Shows a modal dialog for editing a practice: the second constructor gives the practice details
 * control the controller, hands the lab and practice to that controller, and makes it the
 * DataContext. When the window loads, it subscribes to the details control's save event and fills
 * the advice box with translated text. Clicking save sets a flag and closes the window, and the
 * Closing handler turns that flag into the DialogResult.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using DentalObjects= DentalDB.DentalObjects;
using DentalDB.DentalObjects.Controllers;
using DentalDB.DataAccess.Model;
using DentalConfig;

namespace DentalDB.Views
{
	public partial class EditPractice : Window
	{
		/// <summary>
		/// Set only by the save handler and read in Window_Closing, so it stays false unless save
		/// was clicked.
		/// </summary>
		private bool practiceCreated;

		private string _adviceKeyword;

		public EditPractice()
		{
			this.InitializeComponent();
			DentalConfig.VisualTreeConfigurator.Walk(this);
			this.Title = DentalConfig.ConfigBase.Translation[this.Title];			
		}

		public EditPractice(Laboratory lab, Practice practice, PracticeController controller, string adviceKeyword)
			: this()
		{
            practiceDetails.Controller = controller;
			_adviceKeyword = adviceKeyword;
			controller.CurrentLab = lab;
			controller.CurrentPractice = practice;

            DataContext = controller;
		}

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.practiceDetails.SaveButtonClicked += new PracticeDetails.SaveButtonClickedHandler(practiceDetails_SaveButtonClicked);
            // A null keyword leaves the advice box empty instead of looking up a translation.
            this.tbAdvice.Text = _adviceKeyword == null ? "" : DentalConfig.ConfigBase.Translation[_adviceKeyword];

            // The background changes only when the first merged dictionary defines "adviceColor",
            // and that entry is cast to Color.
            if (Application.Current.Resources != null && Application.Current.Resources.MergedDictionaries.Count > 0 && Application.Current.Resources.MergedDictionaries[0].Contains("adviceColor"))
            {
                tbAdvice.Background = new SolidColorBrush(((Color)Application.Current.Resources.MergedDictionaries[0]["adviceColor"]));
            }
        }

        private void practiceDetails_SaveButtonClicked()
        {
            this.practiceCreated = true;
            this.Close();
        }

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            // Closing any way other than save gives false.
            DialogResult = this.practiceCreated;
		}
	}
}
