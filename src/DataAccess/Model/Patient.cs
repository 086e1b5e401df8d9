/*
 * A patient keyed by a composite id whose practice and laboratory parts follow the assigned
 * practice. Equality and hash code both use that id.
 */
using System;

namespace DentalDB.DataAccess.Model
{
    /// <summary>
    /// A patient of a practice.
    /// </summary>
    public class Patient
    {
        private Practice _practice;

        public Patient()
        {
            Id = new PatientIdentifier();
        }

        public PatientIdentifier Id { get; set; }

        public int PatientId
        {
            get { return Id.PatientId; }
            set { Id.PatientId = value; }
        }

        public Practice Practice
        {
            get { return _practice; }
            set
            {
                _practice = value;
                // Setting null keeps the previous practice's ids in Id.
                if (value != null)
                {
                    Id.PracticeId = value.Id.PracticeId;
                    Id.LaboratoryId = value.Id.LaboratoryId;
                }
            }
        }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public DateTime? DateOfBirth { get; set; }

        /// <summary>
        /// Patients with equal Id objects are equal. Because Id changes with Practice, the hash
        /// code changes too, so a patient already added to a hash set can no longer be found there.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Patient;
            return other != null && other.Id.Equals(Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            // A null name gives an empty part, so a patient with only the last name Smith yields "
            // Smith".
            return FirstName + " " + LastName;
        }
    }
}
