using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DentalConfig;
using DentalDB.DataAccess.Model;
using DentalDB.ViewModels;

namespace DentalDB.Views
{
    /// <summary>
    /// The view of <see cref="WorkParamsViewModel"/>: the choice of a material configuration among
    /// the local ones and those published on DentalShare (with its login), and of the machines of a
    /// local one.
    /// </summary>
    public partial class WorkParamsSelectionControl : UserControl, IDentalToolWindowConfirmOrRequestClosing, IDentalToolWindowDialogResult
    {
        private readonly WorkParamsViewModel _viewModel;
        private bool? _dialogResult;

        public WorkParamsSelectionControl(WorkParamsInfo current)
        {
            InitializeComponent();
            _viewModel = new WorkParamsViewModel(current);
            _viewModel.RequestCloseView += (selectionDone, wpInfo) =>
            {
                Selection = wpInfo;
                _dialogResult = selectionDone;
                RequestClosing?.Invoke(this);
            };
            DataContext = _viewModel;
            VisualTreeConfigurator.Walk(this);
        }

        /// <summary>
        /// The configuration chosen; null when the choice was cancelled.
        /// </summary>
        public WorkParamsInfo Selection { get; private set; }

        public bool? DialogResult
        {
            get { return _dialogResult; }
        }

        public event RequestClosingEvent RequestClosing;

        /// <summary>
        /// Shows the choice modally; null when it is cancelled.
        /// </summary>
        public static WorkParamsInfo SelectWorkParams(WorkParamsInfo current)
        {
            var control = new WorkParamsSelectionControl(current);
            var window = new DentalToolWindowBase(Application.Current.MainWindow, control, ConfigBase.Translation["DentalDB.MaterialConfiguration.SelectMaterialConfiguration"])
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            try
            {
                return window.ShowDialog() == true ? control.Selection : null;
            }
            finally
            {
                control._viewModel.Dispose();
            }
        }

        /// <summary>
        /// Closing the window cancels the choice as Cancel does; not while a download runs.
        /// </summary>
        public bool ConfirmClosing()
        {
            bool canCancel = _viewModel.CancelCommand.CanExecute(null);
            if (canCancel)
            {
                _viewModel.CancelCommand.Execute(null);
            }
            return canCancel;
        }

        private void List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_viewModel.OkCommand.CanExecute(null))
            {
                _viewModel.OkCommand.Execute(null);
            }
        }

        private void ButtonLogin_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.DentalShareView.LoginCommand.Execute(_password.Password);
        }
    }
}
