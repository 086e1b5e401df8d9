using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using DentalDB.Base.WorkParameters.Model.Treatment;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.TreatmentParameters;
using DentalDB.DentalObjects;
using MultiDiePlugin.Common;

namespace DentalDB.Views.Interfaces
{
    /// <summary>
    /// The main window's treatment view: it takes the selections made in the practice, patient and
    /// technician screens, and can show a dialog inside itself.
    /// </summary>
    public interface ITreatmentView : INotifyPropertyChanged
    {
        Patient Patient { get; set; }

        Practice Practice { get; set; }

        Technician Technician { get; set; }

        /// <summary>
        /// Shows the dialog inside the main window, hiding the treatment view when asked to.
        /// </summary>
        void SetDialog(UIElement dialog, bool hideMainView);

        /// <summary>
        /// Removes a dialog shown by <see cref="SetDialog"/>.
        /// </summary>
        void UnSetDialog(UIElement dialog);

        ProductionModes ProductionMode { set; }

        /// <summary>
        /// Raised when the user picks another value of a textual treatment parameter.
        /// </summary>
        event Action<ValuedTextualTreatmentParameter, TextualTreatmentParameterValue> TreatmentTextualParameterValueChanged;

        /// <summary>
        /// Raised when the user edits the description of a die (multi-die jobs).
        /// </summary>
        event Action<string, IDieUnit> DieDescriptionChanged;

        /// <summary>
        /// Raised when the user edits the value of a custom info field (the new value).
        /// </summary>
        event Action<ValuedJobCustomInfoField, string> CustomInfoFieldValueChanged;

        /// <summary>
        /// Empties the tooth chart and the tooth-work list.
        /// </summary>
        void ClearToothWork();

        bool IsTreatmentLocallyImported { set; }

        bool IsTreatmentDentalShareImported { set; }

        DateTime Date { get; set; }

        long TrayNo { set; }

        string Notes { get; set; }

        string ProjectUniqueId { set; }

        /// <summary>
        /// The material configuration the job's tooth works are chosen from.
        /// </summary>
        WorkParamsInfo WorkParamsInfo { set; }

        void SetToothWorkList(IList<ToothWork> toothWorks);

        /// <summary>
        /// Shows the job's textual parameters; bothJaws tells whether the job has works in both jaws.
        /// </summary>
        void SetTextualTreatmentParameters(IList<ValuedTextualTreatmentParameter> parameters, bool bothJaws);

        /// <summary>
        /// Shows the job's custom info fields; their drop-down lists come from the history provider.
        /// </summary>
        void SetCustomInfoFields(IList<ValuedJobCustomInfoField> fields, IJobCustomInfoFieldHistoryProvider historyProvider);

        /// <summary>
        /// The saved job's folder and project id (both null while it cannot be launched).
        /// </summary>
        void SetProjectFileSystemInfo(string projectPath, string projectId);

        /// <summary>
        /// A picture of the tooth chart, for the printed order sheet.
        /// </summary>
        BitmapSource ToothSelectionControlAsImage { get; }

        /// <summary>
        /// The die plate of a multi-die job (for the printed batch page).
        /// </summary>
        IMultiDie MultiDieUnit { get; }
    }
}
