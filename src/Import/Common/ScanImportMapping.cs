using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace DentalDB.Import.Common
{
    /// <summary>
    /// A scanner importer's mapping file (settings <c>iTeroMappingDB</c>, <c>ThreeMMappingDB</c>,
    /// <c>TriosMappingDB</c>, <c>E4DMappingDB</c>): the scanner's restoration and material names to
    /// this program's work types and materials, as
    /// <c>&lt;Mapping&gt;&lt;WorkType Scanner="Coping" Name="Crown" /&gt;&lt;Material Scanner="Zr" Name="Zirconia" /&gt;&lt;/Mapping&gt;</c>.
    /// A name the file does not map (or a missing file) is taken as it is.
    /// </summary>
    public class ScanImportMapping
    {
        private readonly Dictionary<string, string> _workTypes = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _materials = new Dictionary<string, string>();

        public ScanImportMapping(string mappingFile)
        {
            if (string.IsNullOrEmpty(mappingFile) || !File.Exists(mappingFile))
            {
                return;
            }
            XElement root = XDocument.Load(mappingFile).Root;
            foreach (XElement e in root.Elements("WorkType"))
            {
                _workTypes[(string)e.Attribute("Scanner")] = (string)e.Attribute("Name");
            }
            foreach (XElement e in root.Elements("Material"))
            {
                _materials[(string)e.Attribute("Scanner")] = (string)e.Attribute("Name");
            }
        }

        public string WorkType(string scannerName)
        {
            string name;
            return scannerName != null && _workTypes.TryGetValue(scannerName, out name) ? name : scannerName;
        }

        public string Material(string scannerName)
        {
            string name;
            return scannerName != null && _materials.TryGetValue(scannerName, out name) ? name : scannerName;
        }
    }
}
