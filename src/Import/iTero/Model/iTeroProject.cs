using System.Collections.Generic;
using System.Xml.Serialization;
using DentalDB.Import.Common;

namespace DentalDB.Import.iTero.Model
{
    /// <summary>
    /// An iTero case: the export file <c>itero_export_&lt;case&gt;.xml</c> in the case folder, as
    /// <c>&lt;iTeroExport&gt;&lt;TreatmentData CaseId= DoctorName= PatientFirstName= PatientLastName= Notes= /&gt;
    /// &lt;Tooth Number= Restoration= Material= /&gt;... &lt;File Name= /&gt;...&lt;/iTeroExport&gt;</c>;
    /// the files named are the case's scans beside it.
    /// </summary>
    [XmlRoot("iTeroExport")]
    public class iTeroProject
    {
        public iTeroTreatmentData TreatmentData { get; set; }

        [XmlElement("Tooth")]
        public List<ScanCaseTooth> Teeth { get; set; }

        [XmlElement("File")]
        public List<iTeroFile> Files { get; set; }

        /// <summary>
        /// The export file.
        /// </summary>
        [XmlIgnore]
        public string ProjectFileName { get; set; }

        /// <summary>
        /// The case folder.
        /// </summary>
        [XmlIgnore]
        public string ProjectPath { get; set; }
    }
}
