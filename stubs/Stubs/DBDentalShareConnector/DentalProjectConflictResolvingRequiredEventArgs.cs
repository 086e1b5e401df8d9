// Replacement for the maker's DBDentalShareConnector library (not to be had): a received project
// would overwrite a different copy received before.
using System;

namespace DBDentalShareConnector
{
    public class DentalProjectConflictResolvingRequiredEventArgs : EventArgs
    {
        public string UserName { get; set; }

        public string Domain { get; set; }

        public string ProjectName { get; set; }

        /// <summary>
        /// Takes the received project over the earlier copy (and reports it as imported).
        /// </summary>
        public Action Callback { get; set; }
    }
}
