using System.Xml.Serialization;

namespace DentalDB.Utils.FTP
{
    /// <summary>
    /// One FTP server of the upload list: the file of its connection settings, and how the server
    /// choice shows it (an empty keyword is the default server).
    /// </summary>
    [XmlType("FTPConfig")]
    public class FTPConfigDescriptor
    {
        [XmlAttribute]
        public string Keyword { get; set; }

        /// <summary>
        /// The server's connection settings file, handed to the FTP upload.
        /// </summary>
        [XmlAttribute]
        public string FileName { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        /// <summary>
        /// Icon file; a relative path lies in the program folder.
        /// </summary>
        [XmlAttribute]
        public string Icon { get; set; }
    }
}
