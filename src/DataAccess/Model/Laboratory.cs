using System.Collections.Generic;

namespace DentalDB.DataAccess.Model
{
    /// <summary>
    /// A laboratory with its practices (clients) and technicians. Id 0 is the program's own
    /// laboratory; a laboratory named "user@domain" holds the projects shared by that DentalShare user.
    /// </summary>
    public class Laboratory
    {
        public Laboratory()
        {
            LaboratoryAddress = new Address();
            PracticeList = new List<Practice>();
            TechnicianList = new List<Technician>();
        }

        public int LaboratoryId { get; set; }

        public string LaboratoryName { get; set; }

        public string LaboratoryLanguage { get; set; }

        public Address LaboratoryAddress { get; set; }

        public IList<Practice> PracticeList { get; set; }

        public IList<Technician> TechnicianList { get; set; }

        public bool IsDentalShareLab()
        {
            return LaboratoryName != null && LaboratoryName.Contains("@");
        }

        public override bool Equals(object obj)
        {
            var other = obj as Laboratory;
            return other != null && other.LaboratoryId == LaboratoryId;
        }

        public override int GetHashCode()
        {
            return LaboratoryId;
        }

        public override string ToString()
        {
            return LaboratoryName;
        }
    }
}
