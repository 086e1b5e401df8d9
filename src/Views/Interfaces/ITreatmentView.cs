using System;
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
        Patient Patient { set; }

        Practice Practice { set; }

        Technician Technician { set; }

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
    }
}
