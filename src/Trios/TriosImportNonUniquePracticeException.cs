namespace DentalDB.Trios
{
    /// <summary>
    /// Several practices of the lab have the order's client name, and no one may choose now.
    /// </summary>
    public class TriosImportNonUniquePracticeException : TriosImportException
    {
        public TriosImportNonUniquePracticeException(string practiceName)
            : base("Practice name not unique: " + practiceName)
        {
        }
    }
}
