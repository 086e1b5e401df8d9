namespace DentalDB.Import.Common
{
    /// <summary>
    /// What the user can do with an entry of a notification list.
    /// </summary>
    public enum CommandAction
    {
        Load,
        Locate,
        ConflictOverride,
        ConflictKeep,
        ConflictResolve,
        Remove,
        ShowChanges
    }
}
