using System;

namespace DentalDB.Persister.Loader
{
    /// <summary>
    /// The project's patient has another name than the stored patient of the same id.
    /// </summary>
    public class PatientNameMismatchException : Exception
    {
        public PatientNameMismatchException(string message)
            : base(message)
        {
        }
    }
}
