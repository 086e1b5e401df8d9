namespace DentalDB.Import.Common
{
    /// <summary>
    /// The imported project against the stored jobs.
    /// </summary>
    public enum ProjectState
    {
        /// <summary>Stored as a new job.</summary>
        Normal,
        /// <summary>A job of the same project was stored already and differs.</summary>
        Duplicate,
        /// <summary>The stored job of the same project was updated.</summary>
        Updated
    }
}
