using System.Xml.Serialization;

namespace DentalDB.Utils.FTP
{
    /// <summary>
    /// An FTP server to upload to, as the FTP configuration file lists it:
    /// <c>&lt;FTPConfig Keyword="…" FileName="server settings file" Description="…" Icon="…" /&gt;</c>.
    /// </summary>
    [XmlType("FTPConfig")]
    public class FTPConfigDescriptor
    {
        /// <summary>
        /// Names the location (translation keys FTP.UploadLocation.&lt;Keyword&gt;.*); empty: the
        /// default location.
        /// </summary>
        [XmlAttribute]
        public string Keyword { get; set; }

        /// <summary>
        /// The server's settings file for WpfFTP (relative to the configuration file's folder).
        /// </summary>
        [XmlAttribute]
        public string FileName { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        /// <summary>
        /// An icon file (relative to the program folder).
        /// </summary>
        [XmlAttribute]
        public string Icon { get; set; }
    }
}
