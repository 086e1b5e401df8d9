using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using DBDentalShareConnector.Model;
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

        ProductionModes ProductionMode { get; set; }

        /// <summary>
        /// Raised when the user picks another value of a textual treatment parameter.
        /// </summary>
        event Action<ValuedTextualTreatmentParameter, TextualTreatmentParameterValue> TreatmentTextualParameterValueChanged;

        /// <summary>
        /// Raised when the user edits the description of a die (multi-die jobs).
        /// </summary>
        event Action<string, IDieUnit> DieDescriptionChanged;

        #region Tooth works, workflow advice and job data (TreatmentController's ToothWork, ToothWorkSelection, CustomDefinitions, Workflow and ViewEvents pieces)

        string Notes { get; set; }

        WorkParamsInfo WorkParamsInfo { set; }

        /// <summary>
        /// Whether the treatment has works in the upper and the lower jaw.
        /// </summary>
        bool BothJawsHasReconstructions { set; }

        /// <summary>
        /// Marks the tooth whose restoration dialog is open.
        /// </summary>
        void MarkTooth(string toothId);

        void UnmarkTooth(string toothId);

        /// <summary>
        /// Removes the work shown on one tooth.
        /// </summary>
        void ClearToothWork(string toothId);

        /// <summary>
        /// Removes the works shown on all teeth.
        /// </summary>
        void ClearToothWork();

        /// <summary>
        /// Shows these tooth works (each on its tooth), keeping the others shown.
        /// </summary>
        void SetToothWorkList(IEnumerable<ToothWork> toothWorks);

        /// <summary>
        /// The neighbour of the tooth towards the back of the jaw, or null.
        /// </summary>
        string GetDistalToothIdForTooth(string toothId);

        /// <summary>
        /// The neighbour of the tooth towards the middle of the jaw, or null.
        /// </summary>
        string GetMesialToothIdForTooth(string toothId);

        /// <summary>
        /// Shows the advice for the next step; helpKey names its online help.
        /// </summary>
        void SetWorkFlowAdvice(string helpKey, string text);

        void SetTextualTreatmentParameters(IList<ValuedTextualTreatmentParameter> parameters, bool workInBothJaws);

        void SetCustomInfoFields(IList<ValuedJobCustomInfoField> fields, IJobCustomInfoFieldHistoryProvider historyProvider);

        /// <summary>
        /// The folder and id of the job's project files.
        /// </summary>
        void SetProjectFileSystemInfo(string projectPath, string projectId);

        /// <summary>
        /// Raised when the user edits the value of a custom info field.
        /// </summary>
        event Action<ValuedJobCustomInfoField, string> CustomInfoFieldValueChanged;

        /// <summary>
        /// Raised when the user clicks the connector of a tooth.
        /// </summary>
        event Action<ConnectorClickedArgs> ConnectorClicked;

        #endregion

        #region Job header, print and launch (TreatmentController.cs, .3, .4)

        bool IsTreatmentLocallyImported { set; }

        bool IsTreatmentDentalShareImported { set; }

        DateTime Date { get; set; }

        long TrayNo { set; }

        string ProjectUniqueId { set; }

        /// <summary>
        /// A picture of the tooth chart, for the printed order sheet.
        /// </summary>
        BitmapSource ToothSelectionControlAsImage { get; }

        /// <summary>
        /// The die plate of a multi-die job (for the printed batch page).
        /// </summary>
        IMultiDie MultiDieUnit { get; }

        /// <summary>
        /// Shows the job's DentalShare conversations (null: none, e.g. for an unsaved job).
        /// </summary>
        void SetDentalshareConversations(IList<Conversation> conversations);

        #endregion

        #region Save, transfer and open (TreatmentController's Saving, TransferAndLoad and ImportAndSetTreatment pieces)

        /// <summary>
        /// True when the connector on the mesial side of the tooth is set.
        /// </summary>
        bool IsSetMesialConnector(string toothId);

        /// <summary>
        /// The description the user gave the die (multi-die jobs).
        /// </summary>
        string GetDieDescriptionForDieId(string dieId);

        /// <summary>
        /// Writes the tooth arc as a preview image; the path has no extension yet.
        /// </summary>
        void SaveToothArcToFile(string pathWithoutExtension);

        /// <summary>
        /// The window the view lies in, as the owner of dialogs.
        /// </summary>
        Window GetWindow();

        /// <summary>
        /// True when every die id lies on the die plate.
        /// </summary>
        bool IsToothIdsFitsMultidie(List<int> dieIds);

        #endregion
    }
}
