using System.Collections.Generic;
using System.Xml.Serialization;
using DentalDB.Import.Common;

namespace DentalDB.ThreeM.Model
{
    /// <summary>
    /// A 3M case file (*.xml in the case folder, or in a zip archive in direct mode), as
    /// <c>&lt;ThreeMProject ProjectId= ScannerId= Practice= PatientFirstName= PatientLastName= Notes=&gt;
    /// &lt;Tooth Number= Restoration= Material= /&gt;...&lt;/ThreeMProject&gt;</c>; the scans (*.stl, *.ply,
    /// *.obj) lie beside it.
    /// </summary>
    [XmlRoot("ThreeMProject")]
    public class ThreeMProject
    {
        [XmlAttribute]
        public string ProjectId { get; set; }

        [XmlAttribute]
        public string ScannerId { get; set; }

        [XmlAttribute]
        public string Practice { get; set; }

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
