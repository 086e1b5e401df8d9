namespace DentalDB.Models
{
    /// <summary>
    /// The program that a launcher button starts.
    /// </summary>
    public class ExecPath
    {
        /// <summary>
        /// Full name of the executable.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Whether the user may choose another executable in the settings window.
        /// </summary>
        public bool UserConfigurable { get; set; }
    }
}
