using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace DentalDB.DentalObjects
{
    /// <summary>
    /// The machines (material filters) of a material configuration, as embedded in it:
    /// <c>&lt;MaterialFilterDefinition&gt;&lt;MaterialFilterList&gt;&lt;MaterialFilter&gt;...</c>
    /// and the materials shown whatever filter is chosen (<c>AlwaysShow</c>).
    /// </summary>
    public class MaterialFilterDefinition
    {
        public List<MaterialFilter> MaterialFilterList { get; set; } = new List<MaterialFilter>();

        public List<string> AlwaysShow { get; set; } = new List<string>();

        public static MaterialFilterDefinition Load(XmlReader reader)
        {
            return (MaterialFilterDefinition)new XmlSerializer(typeof(MaterialFilterDefinition)).Deserialize(reader);
        }
    }
}
