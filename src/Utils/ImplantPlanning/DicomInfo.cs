using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using DentalConfig;

namespace DentalDB.Utils.ImplantPlanning
{
    public class DicomInfo
    {
        /// <summary>
        /// PC-Name of the import PC
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// Normally the DicomSeriesUID, but if more than one Study in a folder can use as unique ID
        /// </summary>
        public string DicomSeriesUID { get; set; }

        /// <summary>
        /// Patientname found in the dicom files 
        /// </summary>
        public string DicomPatientName { get; set; }

        /// <summary>
        /// Base folder for DicomFullDataRelativePaths; combining the two gives the absolute file
        /// paths.
        /// </summary>
        public string DicomSelectedParentFolder { get; set; }

        /// <summary>
        /// Die vollstaendigen Dicom-Daten (einer Serie) 
        /// </summary>
        [XmlArray("DicomFullDataRelativePaths")]
        [XmlArrayItem("DicomRelativeFilePath")]
        public List<string> DicomFullDataRelativePaths { get; set; }

        /// <summary>
        /// gets a list of complete paths of all dicom files 
        /// </summary>
        /// <returns>all filepaths of the dicom data</returns>
        public List<string> DicomFullDataAbsolutePaths()
        {
            // Returns null, not an empty list, when either the base folder or the relative paths
            // are missing, so callers must check for null.
            if (string.IsNullOrWhiteSpace(DicomSelectedParentFolder))
            {
                return null;
            }
            if (DicomFullDataRelativePaths == null || DicomFullDataRelativePaths.Count == 0)
            {
                return null;
            }

            // Path.Combine returns the entry unchanged if it is already rooted, so absolute
            // entries ignore DicomSelectedParentFolder. Example: "C:\\scans" with "s1\\a.dcm"
            // gives "C:\\scans\\s1\\a.dcm".
            return DicomFullDataRelativePaths
                .Select(e => Path.Combine(DicomSelectedParentFolder, e))
                .ToList();
        }


        /// <summary>
        /// Lädt DicomInfo
        /// </summary>
        public static OpResult<DicomInfo> Load(string path)
        {
            // Failures come back inside the OpResult rather than as an exception from this method.
            return DentalConfig.Utils.XmlHelper.DeserializeFromXml<DicomInfo>(path);
        }
    }
}
