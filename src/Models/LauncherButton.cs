namespace DentalDB.Models
{
    /// <summary>
    /// A button of the main window's launcher bar: it starts a program or runs an action.
    /// </summary>
    public class LauncherButton
    {
        public DentalDBAction Action { get; set; }

        /// <summary>
        /// The program the button starts; null for a button that only runs its action.
        /// </summary>
        public ExecPath ExecPath { get; set; }
    }
}
