/*
 * Holds a technician's name; identity comes from the identifier object, which TechnicianId reads
 * and writes through and which Equals and GetHashCode compare.
 */
namespace DentalDB.DataAccess.Model
{
    /// <summary>
    /// A technician of a laboratory. Id 0 asks the lab model for the next free id.
    /// </summary>
    public class Technician
    {
        public Technician()
        {
            // Created up front so TechnicianId, Equals and GetHashCode never meet a null Id.
            Id = new TechnicianIdentifier();
        }

        public TechnicianIdentifier Id { get; set; }

        public int TechnicianId
        {
            get { return Id.TechnicianId; }
            set { Id.TechnicianId = value; }
        }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as Technician;
            return other != null && other.Id.Equals(Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            // A null name part adds nothing, leaving a stray space.
            return FirstName + " " + LastName;
        }
    }
}
