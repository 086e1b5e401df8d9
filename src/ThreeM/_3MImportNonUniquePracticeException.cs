namespace DentalDB.ThreeM
{
    /// <summary>
    /// Several practices of the lab have the case's practice name, and no one may choose now.
    /// </summary>
    public class _3MImportNonUniquePracticeException : _3MImportException
    {
        public _3MImportNonUniquePracticeException(string practiceName)
            : base("Practice name not unique: " + practiceName)
        {
        }
    }
}
