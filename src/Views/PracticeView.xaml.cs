/*
 * Hosts a practice list view. The constructor builds a PracticeViewModel from the given
 * controller, binds it as DataContext, and turns its events into error message boxes, a
 * notification or a close request. A messenger registration keyed by the view model type shows
 * dialog messages and passes the chosen button back. Closing removes that registration before
 * raising RequestClosing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DentalGUIHelper;
using DentalDB.ViewModels;
using Itenso.Windows.Controls.ListViewLayout;


using DentalConfig;
using GalaSoft.MvvmLight.Messaging;
using DentalDB.DentalObjects.Controllers;

namespace DentalDB.Views
{
    /// <summary>
    /// Interaction logic for PracticeView.xaml
    /// </summary>
    public partial class PracticeView : UserControl, IDentalToolWindowConfirmOrRequestClosing
    {
        private PracticeController _practiceController = null;

        PracticeViewModel _vmPractice = null;

        public PracticeView(PracticeController practiceController)
        {
            InitializeComponent();

            _practiceController = practiceController;
            _vmPractice = new PracticeViewModel(practiceController);
            _vmPractice.RequestCloseView += () => Close();

            // Add and clear failures both show the view model's message under the translated error
            // title.
            _vmPractice.AddPracticeFailed += message => SolverenMessageBox.Show(message, ConfigBase.Translation["Error.Title"], MessageBoxButton.OK, MessageBoxImage.Error);

            _vmPractice.ClearPracticeSettingsFailed += message => SolverenMessageBox.Show(message, ConfigBase.Translation["Error.Title"], MessageBoxButton.OK, MessageBoxImage.Error);

            _vmPractice.ClearPracticeSettingsDone += () => SolverenNotification.Show(ConfigBase.Translation["DentalDB.UI.Practice.RemoveClientSpecificValues.Done"], ConfigBase.Translation["Information.Title"], MessageBoxImage.Information, true);
            this.DataContext = _vmPractice;
            
            // Scrolls to the current item whenever the collection view's current position moves.
            table.Items.CurrentChanged += new EventHandler(Items_CurrentChanged);
            this.Loaded += (o, e) =>
            {
                VisualTreeConfigurator.Walk(this);
            };

            // The token typeof(PracticeViewModel) limits this handler to messages sent with that
            // token, and ProcessCallback hands the user's choice back to the sender.
            Messenger.Default.Register<DialogMessage>(this, typeof(PracticeViewModel), msg =>
            {
                var result = SolverenMessageBox.Show(msg.Content, msg.Caption, msg.Button);
                msg.ProcessCallback(result);
            });
        }

        private void Items_CurrentChanged(object sender, EventArgs e)
        {
            // CurrentPosition is -1 when no item is current and can equal Count after moving past
            // the end, so the range check skips scrolling in both cases.
            int i = table.Items.CurrentPosition;
            if (table.Items != null && table.Items.Count > i && i >= 0)
                table.ScrollIntoView(table.Items[i]);
        }

        #region IDentalToolWindowConfirmOrRequestClosing Members

        public bool ConfirmClosing()
        {
            return true;
        }

        public event DentalConfig.RequestClosingEvent RequestClosing;

        #endregion

        private void Close()
        {
            // With no RequestClosing listener nothing happens, and the messenger registration
            // stays in place.
            if (RequestClosing != null)
            {
                if (ConfirmClosing())
                {
                    Messenger.Default.Unregister<DialogMessage>(this, typeof(PracticeViewModel));
                    RequestClosing(this);
                }
            }
        }
    }
}
