// Replacement for the maker's WpfFTP library (not to be had): the settings file of an FTP server
// to upload to.
using System.IO;
using System.Xml.Serialization;

namespace WpfFTP
{
    /// <summary>
    /// <c>&lt;FTPServer&gt;&lt;Host&gt;…&lt;/Host&gt;&lt;Port&gt;21&lt;/Port&gt;&lt;User&gt;…&lt;/User&gt;&lt;Password&gt;…&lt;/Password&gt;&lt;RemoteDir&gt;…&lt;/RemoteDir&gt;&lt;/FTPServer&gt;</c>.
    /// </summary>
    [XmlRoot("FTPServer")]
    public class FTPServerSettings
    {
        public string Host { get; set; }

        public int Port { get; set; } = 21;

        public string User { get; set; } = "anonymous";

        public string Password { get; set; } = "";

        /// <summary>
        /// The folder on the server the projects are uploaded below.
        /// </summary>
        public string RemoteDir { get; set; } = "";

        public bool Passive { get; set; } = true;

        public static FTPServerSettings Load(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                return (FTPServerSettings)new XmlSerializer(typeof(FTPServerSettings)).Deserialize(stream);
            }
        }
    }
}
