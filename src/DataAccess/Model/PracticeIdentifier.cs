/*
 * Gives a practice key value equality over its laboratory and practice ids; Practice compares and
 * hashes by this key.
 */
namespace DentalDB.DataAccess.Model
{
    /// <summary>
    /// Key of a practice: its id within its laboratory.
    /// </summary>
    public class PracticeIdentifier
    {
        public PracticeIdentifier()
        {
        }

        public PracticeIdentifier(int laboratoryId, int practiceId)
        {
            LaboratoryId = laboratoryId;
            // Both parts are plain ints, so Equals and GetHashCode need no null checks.
            PracticeId = practiceId;
        }

        public virtual int LaboratoryId { get; set; }

        public virtual int PracticeId { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as PracticeIdentifier;
            return other != null && other.LaboratoryId == LaboratoryId && other.PracticeId == PracticeId;
        }

        public override int GetHashCode()
        {
            // Example: laboratory 1 with practice 2 hashes to 397 ^ 2 = 399, laboratory 2 with
            // practice 1 to 794 ^ 1 = 795, so swapped ids differ.
            return LaboratoryId * 397 ^ PracticeId;
        }
    }
}
