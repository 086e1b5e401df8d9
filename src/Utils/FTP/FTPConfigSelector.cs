using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace DentalDB.Utils.FTP
{
    /// <summary>
    /// Reads the list of FTP servers a job may be uploaded to:
    /// <code>
    /// &lt;FTPConfigs&gt;
    ///   &lt;FTPConfig Keyword="" FileName="ftp-default.xml" Description="" Icon="" /&gt;
    /// &lt;/FTPConfigs&gt;
    /// </code>
    /// </summary>
    public static class FTPConfigSelector
    {
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(List<FTPConfigDescriptor>),
            null, new System.Type[0], new XmlRootAttribute("FTPConfigs"), null);

        /// <summary>
        /// The servers of the list file, null when the file is missing. A relative FileName lies
        /// beside the list file.
        /// </summary>
        public static List<FTPConfigDescriptor> GetAvailFTPConfigDescriptors(string configFile)
        {
            if (string.IsNullOrEmpty(configFile) || !File.Exists(configFile))
            {
                return null;
            }
            List<FTPConfigDescriptor> descriptors;
            using (Stream stream = File.OpenRead(configFile))
            {
                descriptors = (List<FTPConfigDescriptor>)_serializer.Deserialize(stream);
            }
            string folder = Path.GetDirectoryName(Path.GetFullPath(configFile));
            foreach (FTPConfigDescriptor descriptor in descriptors)
            {
                if (!string.IsNullOrEmpty(descriptor.FileName) && !Path.IsPathRooted(descriptor.FileName))
                {
                    descriptor.FileName = Path.Combine(folder, descriptor.FileName);
                }
            }
            return descriptors;
        }
    }
}
