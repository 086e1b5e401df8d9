using System;

namespace DentalDB.ThreeM
{
    /// <summary>
    /// A 3M case that cannot be imported.
    /// </summary>
    public class _3MImportException : Exception
    {
        public _3MImportException(string message)
            : base(message)
        {
        }
    }
}
