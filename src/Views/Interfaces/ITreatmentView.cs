using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using DentalDB.Base.WorkParameters.Model.Treatment;
using DentalDB.DataAccess.Model;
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

        DateTime Date { get; }

        string Notes { get; }

        long TrayNo { set; }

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
    }
}
