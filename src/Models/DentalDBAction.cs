namespace DentalDB.Models
{
    /// <summary>
    /// What a launcher button of the main window does besides starting a program.
    /// </summary>
    public enum DentalDBAction
    {
        None,

        /// <summary>Copies the project to the network folder of the <see cref="DentalConfig.NetworkCopyingButton"/>.</summary>
        Upload
    }
}
