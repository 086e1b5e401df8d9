namespace DentalDB.Import.Common
{
    /// <summary>
    /// How far the import of a project got, as its notification entry shows it.
    /// </summary>
    public enum ImportState
    {
        /// <summary>Imported.</summary>
        Normal,
        /// <summary>The project exists already and differs; the resolve action overwrites it.</summary>
        Warning,
        /// <summary>The user must decide (practice, project type, patient data); the resolve action asks.</summary>
        Conflict,
        /// <summary>Not imported.</summary>
        Error,
        /// <summary>Stored, but a later step (copying the scan data, moving the source) failed; the resolve action retries it.</summary>
        PartiallyImported
    }
}
