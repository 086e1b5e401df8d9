// Replacement for the maker's DBDentalShareConnector library (not to be had): a shared project
// was received.
using System;
using System.Collections.Generic;

namespace DBDentalShareConnector
{
    public class DentalProjectImportedEventArgs : EventArgs
    {
        /// <summary>
        /// The received files (full paths), the <c>.transfermetadata</c> among them.
        /// </summary>
        public List<string> FileList { get; set; }

        public string UserName { get; set; }

        public string Domain { get; set; }

        public string ProjectName { get; set; }

        /// <summary>
        /// The folder the project was received into.
        /// </summary>
        public string ProjectPath { get; set; }

        public Guid? ProjectGUID { get; set; }
    }
}
