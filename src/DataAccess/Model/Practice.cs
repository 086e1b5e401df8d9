using System.Collections.Generic;
using System.ComponentModel;
using DentalDB.Utils;

namespace DentalDB.DataAccess.Model
{
    /// <summary>
    /// A practice (client) of a laboratory with its patients. Id 0 asks the lab model for the next
    /// free id.
    /// </summary>
    public class Practice
    {
        private Laboratory _laboratory;

        static Practice()
        {
            // Offers the address parts as properties "PracticeAddress.City" etc. to binding and sorting.
            TypeDescriptor.AddProvider(new PracticeDescriptionProvider(), typeof(Practice));
        }

        public Practice()
        {
            Id = new PracticeIdentifier();
            PracticeAddress = new Address();
            PatientList = new List<Patient>();
            AllowedImportedIds = new List<string>();
        }

        public PracticeIdentifier Id { get; set; }

        public int PracticeId
        {
            get { return Id.PracticeId; }
            set { Id.PracticeId = value; }
        }

        public Laboratory Laboratory
        {
            get { return _laboratory; }
            set
            {
                _laboratory = value;
                if (value != null)
                {
                    Id.LaboratoryId = value.LaboratoryId;
                }
            }
        }

        public string PracticeName { get; set; }

        public string PracticeLanguage { get; set; }

        public string EMail { get; set; }

        public Address PracticeAddress { get; set; }

        /// <summary>
        /// Client ids of scan imports that are taken as this practice.
        /// </summary>
        public IList<string> AllowedImportedIds { get; set; }

        /// <summary>
        /// Set for a practice created by an import whose data the user must still complete.
        /// </summary>
        public bool IsDataCompletionRequired { get; set; }

        public IList<Patient> PatientList { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as Practice;
            return other != null && other.Id.Equals(Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return PracticeName;
        }
    }
}
