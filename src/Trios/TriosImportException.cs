using System;

namespace DentalDB.Trios
{
    /// <summary>
    /// A TRIOS order that cannot be imported.
    /// </summary>
    public class TriosImportException : Exception
    {
        public TriosImportException(string message)
            : base(message)
        {
        }
    }
}
