namespace DentalDB.Utils.BitMasking
{
    /// <summary>
    /// Base of the classes that name the bits of a flags column.
    /// </summary>
    class Bitmask
    {
    }
}
