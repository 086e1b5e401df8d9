using System;

namespace DentalDB.Persister.Loader
{
    /// <summary>
    /// The project's patient has another date of birth than the stored patient of the same id.
    /// </summary>
    public class PatientDateOfBirthMismatchException : Exception
    {
        public PatientDateOfBirthMismatchException(string message)
            : base(message)
        {
        }
    }
}
