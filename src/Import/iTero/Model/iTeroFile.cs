using System.Xml.Serialization;

namespace DentalDB.Import.iTero.Model
{
    /// <summary>
    /// A scan file an iTero export names, relative to the case folder.
    /// </summary>
    public class iTeroFile
    {
        [XmlAttribute]
        public string Name { get; set; }
    }
}
