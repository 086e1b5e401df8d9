/*
 * Gives a technician key value equality over its laboratory and technician ids, in the same way as
 * the practice key.
 */
namespace DentalDB.DataAccess.Model
{
    /// <summary>
    /// Key of a technician: its id within its laboratory.
    /// </summary>
    public class TechnicianIdentifier
    {
        public virtual int LaboratoryId { get; set; }

        public virtual int TechnicianId { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as TechnicianIdentifier;
            return other != null && other.LaboratoryId == LaboratoryId && other.TechnicianId == TechnicianId;
        }

        public override int GetHashCode()
        {
            // The factor 397 keeps equal ids from cancelling: 5 and 5 give 1985 ^ 5 = 1988, not 0.
            return LaboratoryId * 397 ^ TechnicianId;
        }
    }
}
