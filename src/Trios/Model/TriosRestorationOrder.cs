/*
 * The restoration order of a TRIOS project: its header plus one entry per tooth.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using DentalDB.Import.Common;

namespace DentalDB.Trios.Model
{
    public class TriosRestorationOrder
    {
        public TriosOrderInfo OrderInfo { get; set; }

        /// <summary>
        /// Each repeated Tooth element, without a wrapping element, becomes one item.
        /// </summary>
        [XmlElement("Tooth")]
        public List<ScanCaseTooth> Teeth { get; set; }
    }
}
