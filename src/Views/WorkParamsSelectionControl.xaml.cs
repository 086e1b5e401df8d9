using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DentalConfig;
using DentalConfig.Utils;
using DentalDB.DataAccess.Model;
using DentalDB.DentalObjects.Utils;
using DentalDB.ViewModels;

namespace DentalDB.Views
{
    /// <summary>
    /// The choice of a material configuration among the local ones (the standard configuration and
    /// <see cref="ApplicationSettingsDB.LocalWorkParamsDBList"/>).
    /// </summary>
    public partial class WorkParamsSelectionControl : UserControl, IDentalToolWindowConfirmOrRequestClosing, IDentalToolWindowDialogResult
    {
        private bool? _dialogResult;

        public WorkParamsSelectionControl(WorkParamsInfo current)
        {
            InitializeComponent();
            WorkParamsMachinePreferenceList preferences = WorkParamsMachinePreferenceList.Load(WorkParamsMachinePreferenceList.FileLocation).Result
                ?? new WorkParamsMachinePreferenceList();
            ApplicationSettingsDB settings = Config.ApplicationSettings;
            var files = new Dictionary<string, string> { { "Standard", settings.WorkParamsDB } };
            foreach (KeyValuePair<string, string> entry in settings.LocalWorkParamsDBList ?? new Dictionary<string, string>())
            {
                files[entry.Key] = entry.Value;
            }
            List<LocalWorkParamDescriptor> descriptors = files.Select(f => new LocalWorkParamDescriptor(f.Key, f.Value, preferences)).ToList();
            _workParamsList.ItemsSource = descriptors;
            WorkParamsInfoLocal currentLocal = (current ?? WorkParamsInfo.Default) as WorkParamsInfoLocal;
            _workParamsList.SelectedItem = currentLocal == null ? null
                : descriptors.FirstOrDefault(d => string.Equals(Path.GetFullPath(d.FileName), currentLocal.FullFileName, StringComparison.OrdinalIgnoreCase));
            VisualTreeConfigurator.Walk(this);
        }

        /// <summary>
        /// The configuration chosen, read from its file; null when the choice was cancelled.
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
            control.RequestClosing += sender => window.Close();
            return window.ShowDialog() == true ? control.Selection : null;
        }

        public bool ConfirmClosing()
        {
            return true;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            var descriptor = _workParamsList.SelectedItem as LocalWorkParamDescriptor;
            if (descriptor == null)
            {
                return;
            }
            try
            {
                Selection = WorkParamsInfoHelper.FromFileReadOnly(descriptor.FileName, Config.ApplicationSettings.EnableUnsignedWorkParams);
                if (_useSelectionAsDefault.IsChecked == true)
                {
                    WorkParamsInfoHelper.UpdateDefaultWorkParams(Selection);
                }
            }
            catch (WorkParamsSignatureMismatchException)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["SignatureVerificationWorkParamsError"],
                    ConfigBase.Translation["WorkParams.VerficationError.Title"], MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            catch (Exception ex)
            {
                SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("MaterialConfiguration.LocalLoadFailed", descriptor.FileName, ex.GetExceptionMessageIncludingInnerExceptions()));
                return;
            }
            Close(true);
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

        private void Close(bool selectionDone)
        {
            _dialogResult = selectionDone;
            RequestClosing?.Invoke(this);
        }
    }
}
