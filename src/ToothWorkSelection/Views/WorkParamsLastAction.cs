namespace DentalDB.ToothWorkSelection.Views
{
    /// <summary>
    /// What the tooth work dialog did when it was closed.
    /// </summary>
    public enum WorkParamsLastAction
    {
        Undefined,
        makeWork,
        clearTooth
    }
}
