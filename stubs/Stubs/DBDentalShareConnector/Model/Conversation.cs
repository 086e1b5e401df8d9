// Replacement for the maker's DBDentalShareConnector library (not to be had): a conversation
// (thread) about a project with a partner.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DBDentalShareConnector.Model
{
    public class Conversation
    {
        public Guid ThreadGuid { get; set; }

        public Guid ProjectGuid { get; set; }

        public string ProjectPath { get; set; }

        public string ProjectName { get; set; }

        /// <summary>
        /// "user@domain" of the other side.
        /// </summary>
        public string Partner { get; set; }

        /// <summary>
        /// The transfers in the order of their dates.
        /// </summary>
        public List<DentalshareTransferMetadata> Transfers { get; } = new List<DentalshareTransferMetadata>();

        /// <summary>
        /// The status the newest transfer with a status reported; null when none did.
        /// </summary>
        public string LastStatus
        {
            get
            {
                DentalshareTransferMetadata last = Transfers.LastOrDefault(t => t.StatusUpdateSpecified);
                return last == null ? null : last.StatusUpdate;
            }
        }

        public DateTime LastUpdate
        {
            get { return Transfers.Count == 0 ? DateTime.MinValue : Transfers[Transfers.Count - 1].Date; }
        }
    }
}
