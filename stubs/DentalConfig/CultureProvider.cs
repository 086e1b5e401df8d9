// Replacement for the maker's DentalConfig library (not to be had): the culture database (the
// cultures the program offers, with their names).
using System.Collections.Generic;
using System.Xml.Linq;

namespace DentalConfig
{
    /// <summary>
    /// Culture file: <c>&lt;Cultures&gt;&lt;Culture Name="de-DE"&gt;Deutsch&lt;/Culture&gt;&lt;/Cultures&gt;</c>.
    /// </summary>
    public class CultureProvider
    {
        public IDictionary<string, string> Cultures { get; } = new Dictionary<string, string>();

        public void Load(string file)
        {
            foreach (XElement culture in XDocument.Load(file).Root.Elements("Culture"))
            {
                Cultures[(string)culture.Attribute("Name")] = culture.Value;
            }
        }
    }
}
