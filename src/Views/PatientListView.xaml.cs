/*
 * Hosts the patient list as an AbstractView. Its only work is to run VisualTreeConfigurator.Walk
 * over its visual tree once the control has loaded.
 */
using DentalConfig;
using DentalDB.DentalObjects;
using DentalDB.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DentalDB.Views
{
    /// <summary>
    /// Interaction logic for PatientListView.xaml
    /// </summary>
    public partial class PatientListView : UserControl, AbstractView
    {        
        public PatientListView()
        {
            InitializeComponent();
        }

        #region Model changes
        /// <summary>
        /// Required by AbstractView. Model property changes are accepted and ignored here.
        /// </summary>
        public void ModelPropertyChange(Object o, PropertyChangedEventArgs evt)
        {            
        }
        #endregion // Model changes

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            VisualTreeConfigurator.Walk(this);
        }
    }
}
