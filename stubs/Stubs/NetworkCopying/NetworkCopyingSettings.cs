// Replacement for the maker's NetworkCopying library (not to be had): the network-copy settings
// file, the file groups offered for copying.
using System.Collections.Generic;
using System.Xml.Serialization;
using DentalConfig.FileFilters;

namespace NetworkCopying
{
    [XmlRoot("NetworkCopying")]
    public class NetworkCopyingSettings
    {
        [XmlElement("FilterGroup")]
        public List<FilterGroup> FilterGroups { get; set; } = new List<FilterGroup>();
    }
}
