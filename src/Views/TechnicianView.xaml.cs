/*
 * Hosts the technician editor as a closable tool window. It creates a TechnicianViewModel from the
 * given controller and sets it as DataContext. It also turns the view model's close request into
 * the RequestClosing event and shows add failures in an error message box.
 */
using DentalConfig;
using DentalDB.Controllers;
using DentalDB.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DentalDB.Views
{
    /// <summary>
    /// Interaction logic for TechnicianView.xaml
    /// </summary>
    public partial class TechnicianView : UserControl, IDentalToolWindowConfirmOrRequestClosing
    {
        private TechnicianViewModel _vmTechnician;
        private TechnicianController _techicianController;
        public TechnicianView(TechnicianController technicianController)
        {
            _techicianController = technicianController;
            InitializeComponent();

            // In the designer no view model is created and no events are wired, so only the XAML
            // layout is shown.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            _vmTechnician = new TechnicianViewModel(_techicianController);
            _vmTechnician.RequestCloseView += () => Close();
            _vmTechnician.AddTechnicianFailed += delegate(string message)
            {
                SolverenMessageBox.Show(message, ConfigBase.Translation["Error.Title"],MessageBoxButton.OK , MessageBoxImage.Hand);
            };

            this.DataContext = _vmTechnician;

            this.table.Items.CurrentChanged += new EventHandler(Items_CurrentChanged);
            this.Loaded += (object sender, RoutedEventArgs e) => 
            {
                VisualTreeConfigurator.Walk(this);
            };
        }

        /// <summary>
        /// Keeps the table's current item visible. CurrentPosition is -1 when there is no current
        /// item, and the range check skips that case.
        /// </summary>
        private void Items_CurrentChanged(object sender, EventArgs e)
        {
            int position = this.table.Items.CurrentPosition;
            if (this.table.Items != null && this.table.Items.Count > position && position>=0)
            {
                this.table.ScrollIntoView(this.table.Items[position]);
            }
        }

        #region IDentalToolWindowConfirmOrRequestClosing methods

        public bool ConfirmClosing()
        {
            return true;
        }
        /// <summary>
        /// RequestClosing is raised only when someone subscribes to it and ConfirmClosing agrees,
        /// which it always does here. Without a subscriber, a close request from the view model has
        /// no effect.
        /// </summary>
        private void Close()
        {
            if (RequestClosing != null)
            {
                if (ConfirmClosing())
                    RequestClosing(this);
            }
        }

        public event RequestClosingEvent RequestClosing;
        #endregion
    }
}
