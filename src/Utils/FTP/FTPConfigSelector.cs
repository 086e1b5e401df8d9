using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace DentalDB.Utils.FTP
{
    /// <summary>
    /// Reads the FTP configuration file: <c>&lt;FTPConfigs&gt;&lt;FTPConfig … /&gt;…&lt;/FTPConfigs&gt;</c>.
    /// </summary>
    public static class FTPConfigSelector
    {
        /// <summary>
        /// The servers listed, their settings files made absolute; null when there is no such file.
        /// </summary>
        public static List<FTPConfigDescriptor> GetAvailFTPConfigDescriptors(string configFile)
        {
            if (string.IsNullOrEmpty(configFile) || !File.Exists(configFile))
            {
                return null;
            }
            List<FTPConfigDescriptor> list;
            using (var stream = File.OpenRead(configFile))
            {
                list = (List<FTPConfigDescriptor>)new XmlSerializer(typeof(List<FTPConfigDescriptor>), new XmlRootAttribute("FTPConfigs")).Deserialize(stream);
            }
            foreach (FTPConfigDescriptor descriptor in list)
            {
                descriptor.FileName = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(configFile)), descriptor.FileName ?? "");
            }
            return list;
        }
    }
}
