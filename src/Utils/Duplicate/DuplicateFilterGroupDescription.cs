/*
 * Data holder for XML serialization: DuplicateFilters is read and written as repeated FilterGroup
 * elements, with no wrapper element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using DentalConfig;
using DentalConfig.FileFilters;
using DentalDB.Utils;

namespace DentalDB.Utils.Duplicate
{
    public class DuplicateFilterGroupDescription
    {
        [XmlElement("FilterGroup")]
        public List<FilterGroup> DuplicateFilters { get; set; }
    }
}
