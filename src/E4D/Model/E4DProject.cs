using System.Collections.Generic;
using System.Xml.Serialization;
using DentalDB.Import.Common;

namespace DentalDB.E4D.Model
{
    /// <summary>
    /// An E4D case: its summary file (summary*.xml in the case folder), as
    /// <c>&lt;Summary ProjectId= PatientFirstName= PatientLastName= Notes=&gt;&lt;Tooth Number= Restoration=
    /// Material= /&gt;...&lt;/Summary&gt;</c>; the scans (*.stl, *.ply, *.obj) lie beside it. The practice is
    /// not in the case: the importer gives it.
    /// </summary>
    [XmlRoot("Summary")]
    public class E4DProject
    {
        [XmlAttribute]
        public string ProjectId { get; set; }

        [XmlAttribute]
        public string PatientFirstName { get; set; }

        [XmlAttribute]
        public string PatientLastName { get; set; }

        [XmlAttribute]
        public string Notes { get; set; }

        [XmlElement("Tooth")]
        public List<ScanCaseTooth> Teeth { get; set; }
    }
}
