namespace DentalDB.Import.Common
{
    /// <summary>
    /// How a dental-project import was started; an automatic import removes its source when done.
    /// </summary>
    public enum ImportMode
    {
        Manual,
        Automatic
    }
}
