using System;

namespace DentalDB.DentalObjects.Utils
{
    /// <summary>
    /// Content that is not a valid material configuration; the message tells why.
    /// </summary>
    public class InvalidWorkParamsDataException : Exception
    {
        public InvalidWorkParamsDataException(string message) : base(message)
        {
        }

        public InvalidWorkParamsDataException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
