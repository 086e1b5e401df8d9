// Replacement for the maker's DBDentalShareConnector library (not to be had): the import of the
// download client's folder for a practice management system.
using System;

namespace DBDentalShareConnector
{
    public class PMSDentalshareImport
    {
        private static readonly Lazy<PMSDentalshareImport> _instance = new Lazy<PMSDentalshareImport>(() => new PMSDentalshareImport());

        public static PMSDentalshareImport Instance
        {
            get { return _instance.Value; }
        }

        public string ImportFolder { get; set; }

        /// <summary>
        /// Takes over the transfers of <see cref="ImportFolder"/>; they are reported by
        /// <see cref="DentalShareImport"/>'s events.
        /// </summary>
        public void ImportNow()
        {
            if (!string.IsNullOrEmpty(ImportFolder))
            {
                DentalShareImport.Instance.ImportDentalProjectsFromDentalShare(ImportFolder);
            }
        }
    }
}
