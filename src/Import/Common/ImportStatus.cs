namespace DentalDB.Import.Common
{
    /// <summary>
    /// Result of a scanner converter's <c>Convert</c>.
    /// </summary>
    public enum ImportStatus
    {
        None,
        /// <summary>Converted.</summary>
        Succeeded,
        /// <summary>Converted with warnings (the warnings text says which).</summary>
        Warning,
        /// <summary>Not converted (the warnings text says why).</summary>
        Failed,
        /// <summary>The user cancelled the practice selection.</summary>
        UserCancel
    }
}
