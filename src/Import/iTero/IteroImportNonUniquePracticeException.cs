using System;

namespace DentalDB.Import.iTero
{
    /// <summary>
    /// Several practices of the lab have the case's doctor name, and the choice is postponed.
    /// </summary>
    public class IteroImportNonUniquePracticeException : Exception
    {
        public IteroImportNonUniquePracticeException(string practiceName, string caseId)
            : base("Practice name not unique: " + practiceName)
        {
            PracticeName = practiceName;
            CaseId = caseId;
        }

        public string PracticeName { get; private set; }

        public string CaseId { get; private set; }
    }
}
