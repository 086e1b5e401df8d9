namespace DentalDB.Import.Common
{
    /// <summary>
    /// The notification list of one importer.
    /// </summary>
    public interface IImportNotificationController
    {
        /// <summary>
        /// Opens the jobs of the list's entries.
        /// </summary>
        ITreatmentPresenter Controller { get; set; }

        void AddProject(ImportInfo importInfo);

        /// <summary>
        /// Adds an error entry with the message.
        /// </summary>
        void ShowError(string error);
    }
}
