// Replacement for the maker's DBDentalShareConnector library (not to be had): a received project
// could not be taken over.
using System;

namespace DBDentalShareConnector
{
    public class DentalProjectImportFailedEventArgs : EventArgs
    {
        public string Error { get; set; }
    }
}
