/*
 * Gives a patient key value equality over its laboratory, practice and patient ids, so keys built
 * separately compare and hash alike.
 */
namespace DentalDB.DataAccess.Model
{
    /// <summary>
    /// Key of a patient: its id within its practice.
    /// </summary>
    public class PatientIdentifier
    {
        public virtual int LaboratoryId { get; set; }

        public virtual int PracticeId { get; set; }

        public virtual int PatientId { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as PatientIdentifier;
            return other != null && other.LaboratoryId == LaboratoryId && other.PracticeId == PracticeId && other.PatientId == PatientId;
        }

        public override int GetHashCode()
        {
            // Example: ids 1, 2 and 3 give (397 ^ 2) * 397 ^ 3 = 399 * 397 ^ 3 = 158403 ^ 3 =
            // 158400.
            return (LaboratoryId * 397 ^ PracticeId) * 397 ^ PatientId;
        }
    }
}
