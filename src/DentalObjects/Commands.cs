using System.Windows.Input;

namespace DentalDB.DentalObjects
{
    /// <summary>
    /// The program's routed commands; their handlers are registered by the controllers.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Opens the practice screen; parameter { laboratory, practice }.
        /// </summary>
        public static readonly RoutedUICommand EditPractice = new RoutedUICommand("EditPractice", "EditPractice", typeof(Commands));

        /// <summary>
        /// Opens the technician screen; parameter { laboratory, technician }.
        /// </summary>
        public static readonly RoutedUICommand EditTechnician = new RoutedUICommand("EditTechnician", "EditTechnician", typeof(Commands));

        /// <summary>
        /// Opens the patient screen; parameter { practice, patient }.
        /// </summary>
        public static readonly RoutedUICommand EditPatient = new RoutedUICommand("EditPatient", "EditPatient", typeof(Commands));
    }
}
