using System.Windows;
using DentalDB.DataAccess.Model;

namespace DentalDB.Views.Interfaces
{
    /// <summary>
    /// The main window's treatment view: it takes the selections made in the practice, patient and
    /// technician screens, and can show a dialog inside itself.
    /// </summary>
    public interface ITreatmentView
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
    }
}
