using System.Xml.Serialization;

namespace DentalDB.Import.Common
{
    /// <summary>
    /// A tooth of a scanner's case: its number (FDI) and the scanner's names of the restoration and
    /// the material, mapped to work type and material by the importer's mapping file.
    /// </summary>
    public class ScanCaseTooth
    {
        [XmlAttribute]
        public string Number { get; set; }

        [XmlAttribute]
        public string Restoration { get; set; }

        [XmlAttribute]
        public string Material { get; set; }
    }
}
