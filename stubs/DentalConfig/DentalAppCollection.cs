// Replacement for the maker's DentalConfig library (not to be had): the applications each program
// of the maker may run as.
using System.Collections.Generic;

namespace DentalConfig
{
    public static class DentalAppCollection
    {
        /// <summary>
        /// The applications the DentalDB program may run as.
        /// </summary>
        public static readonly ICollection<DentalApps> DB = new HashSet<DentalApps>
        {
            DentalApps.DentalDB, DentalApps.GettInMyMouth, DentalApps.ImplantPlanning, DentalApps.RaltaVia
        };
    }
}
