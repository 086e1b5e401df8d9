// Replacement for the maker's DBDentalShareConnector library (not to be had): the
// <c>.transfermetadata</c> file that goes with every transfer of a project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace DBDentalShareConnector.Model
{
    /// <summary>
    /// One transfer of a conversation (thread) about a project: who sent it, what it asks for,
    /// the status it reports and the files it carries.
    /// </summary>
    [XmlRoot("TransferMetadata")]
    public class DentalshareTransferMetadata
    {
        public const string Extension = ".transfermetadata";

        public Guid ThreadGUID { get; set; }

        public Guid ProjectGUID { get; set; }

        public string ProjectName { get; set; }

        /// <summary>
        /// "user@domain" of the sender.
        /// </summary>
        public string Sender { get; set; }

        /// <summary>
        /// "user@domain" of the recipient; empty: anyone but the sender.
        /// </summary>
        public string Recipient { get; set; }

        public DateTime Date { get; set; }

        public bool IsResponse { get; set; }

        public bool IsSentUsingBidirectionalFormat { get; set; }

        public string RequestedService { get; set; }

        public string StatusUpdate { get; set; }

        [XmlArrayItem("File")]
        public List<string> FileList { get; set; }

        [XmlIgnore]
        public bool RequestedServiceSpecified
        {
            get { return !string.IsNullOrEmpty(RequestedService); }
        }

        [XmlIgnore]
        public bool StatusUpdateSpecified
        {
            get { return !string.IsNullOrEmpty(StatusUpdate); }
        }

        /// <summary>
        /// The file it was loaded from or saved to.
        /// </summary>
        [XmlIgnore]
        public string FileName { get; private set; }

        /// <summary>
        /// Null when the file is missing or is no transfer metadata.
        /// </summary>
        public static DentalshareTransferMetadata Load(string file)
        {
            try
            {
                using (var stream = File.OpenRead(file))
                {
                    var metadata = (DentalshareTransferMetadata)new XmlSerializer(typeof(DentalshareTransferMetadata)).Deserialize(stream);
                    metadata.FileName = file;
                    return metadata;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }

        public void Save(string file)
        {
            using (var stream = File.Create(file))
            {
                new XmlSerializer(typeof(DentalshareTransferMetadata)).Serialize(stream, this);
            }
            FileName = file;
        }

        /// <summary>
        /// The user part and the domain part of "user@domain".
        /// </summary>
        public static string[] SplitPartner(string partner)
        {
            string[] parts = (partner ?? "").Split(new[] { '@' }, 2);
            return new[] { parts[0], parts.Length > 1 ? parts[1] : "" };
        }
    }
}
