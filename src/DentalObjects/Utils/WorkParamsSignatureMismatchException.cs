using System;

namespace DentalDB.DentalObjects.Utils
{
    /// <summary>
    /// A material configuration's signature does not hold: its content differs from the recorded
    /// hash, it is unsigned where unsigned configurations are not allowed, or its signature cannot
    /// be verified.
    /// </summary>
    public class WorkParamsSignatureMismatchException : Exception
    {
        public WorkParamsSignatureMismatchException(string message) : base(message)
        {
        }
    }
}
