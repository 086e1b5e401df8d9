/*
 * XML-serialized record of an implant planning session: DICOM file paths, input scans with their
 * SHA-256 hashes and part types, the jaw planned, and DICOM registration objects. Two lookups over
 * the loaded data are included.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


namespace DentalDB.Utils.ImplantPlanning
{
    [XmlRoot("ImplantPlanningInfo")]
    public class ImplantPlanningInfo
    {
        public ImplantPlanningDicomInfo DicomInformation { get; set; }
        public List<ImplantPlanningInputFile> ImplantPlanningInputFiles { get; set; }
        public string JawThatWasUsedForPlanning { get; set; }
        public DicomRegistrationInformation DicomRegistrationInformation { get; set; }

        /// <summary>
        /// Returns the first input file whose ToothPartType is UnsegmentedJaw in any letter case,
        /// or null when the list is missing or holds none.
        /// </summary>
        public ImplantPlanningInputFile FindJawScanDesignWasMadeFor()
        {
            if (ImplantPlanningInputFiles == null) return null;
           
            return ImplantPlanningInputFiles.FirstOrDefault(i => string.Equals(i.ToothPartType, "UnsegmentedJaw",System.StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Returns the available registration object whose checksum equals the recorded one in an
        /// exact, case-sensitive comparison. Returns null when the registration block or its list
        /// is missing, the recorded checksum is blank, or nothing matches.
        /// </summary>
        public DicomRegistrationObjectInformation FindDicomRegistrationObjectUsed()
        {
            if (DicomRegistrationInformation != null && DicomRegistrationInformation.AvailableDicomRegistrationObjects != null && !string.IsNullOrWhiteSpace(DicomRegistrationInformation.RegistrationObjectChecksumUsedForRegistration))
            {
                return DicomRegistrationInformation.AvailableDicomRegistrationObjects.FirstOrDefault(i => string.Equals(i.RegistrationObjectChecksum, DicomRegistrationInformation.RegistrationObjectChecksumUsedForRegistration));
            }

            return null;
        }
    }

    public class ImplantPlanningDicomInfo
    {
        public List<string> DicomFilePaths { get; set; }
    }

    public class ImplantPlanningInputFile
    {
        public string FileName { get; set; }

        [XmlElement("SHA256FileHash")]
        public string SHA256FileHash { get; set; }

        [XmlElement("ToothPartType")]
        public string ToothPartType { get; set; }
    }

    public class DicomRegistrationInformation
    {
        /// <summary>
        /// Serialized as an AvailableDicomRegistrationObjects element that wraps one
        /// DicomRegistrationObjectInformation element per item.
        /// </summary>
        [XmlArray("AvailableDicomRegistrationObjects")]
        [XmlArrayItem("DicomRegistrationObjectInformation")]
        public List<DicomRegistrationObjectInformation> AvailableDicomRegistrationObjects { get; set; }

        [XmlElement("RegistrationObjectChecksumUsedForRegistration")]
        public string RegistrationObjectChecksumUsedForRegistration { get; set; }
    }

    public class DicomRegistrationObjectInformation
    {
        [XmlElement("FileName")]
        public string FileName { get; set; }

        [XmlElement("RegistrationObjectChecksum")]
        public string RegistrationObjectChecksum { get; set; }
    }
}
