/*
 * The header of a TRIOS order, read from attributes of OrderInfo; the converter uses Client to
 * find the practice.
 */
using System.Xml.Serialization;

namespace DentalDB.Trios.Model
{
    public class TriosOrderInfo
    {
        /// <summary>
        /// Required: if it is null or empty, the converter rejects the order.
        /// </summary>
        [XmlAttribute]
        public string ThreeShapeOrderNo { get; set; }

        [XmlAttribute]
        public string Client { get; set; }

        [XmlAttribute]
        public string PatientFirstName { get; set; }

        [XmlAttribute]
        public string PatientLastName { get; set; }

        [XmlAttribute]
        public string Notes { get; set; }
    }
}
