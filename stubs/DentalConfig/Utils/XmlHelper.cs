// Replacement for the maker's DentalConfig library (not to be had): XML file helpers.
using System;
using System.IO;
using System.Xml.Serialization;

namespace DentalConfig.Utils
{
    public static class XmlHelper
    {
        /// <summary>
        /// Reads an object from an XML file written by the XmlSerializer. A missing path or file,
        /// or a file that does not deserialize, gives a failed result instead of an exception.
        /// </summary>
        public static OpResult<T> DeserializeFromXml<T>(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return OpResult.FromError<T>(string.Format("File not found: {0}", path));
            }
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return OpResult.FromSuccess((T)new XmlSerializer(typeof(T)).Deserialize(stream));
                }
            }
            catch (Exception ex)
            {
                return OpResult<T>.FromException(ex);
            }
        }
    }
}
