using System.Xml.Serialization;

namespace DentalDB.Import.iTero.Model
{
    /// <summary>
    /// The order part of an iTero export: case id, doctor (the practice), patient and notes.
    /// </summary>
    public class iTeroTreatmentData
    {
        [XmlAttribute]
        public string CaseId { get; set; }

        [XmlAttribute]
        public string DoctorName { get; set; }

        [XmlAttribute]
        public string PatientFirstName { get; set; }

        [XmlAttribute]
        public string PatientLastName { get; set; }

        [XmlAttribute]
        public string Notes { get; set; }
    }
}
