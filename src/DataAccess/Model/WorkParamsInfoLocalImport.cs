using System;

namespace DentalDB.DataAccess.Model
{
    /// <summary>
    /// A material configuration that came with an imported project and is not in the local list;
    /// its content is kept in the configuration cache.
    /// </summary>
    public class WorkParamsInfoLocalImport : WorkParamsInfo
    {
        public const string UriScheme = "import";

        /// <summary>
        /// Name of the file the configuration had where it came from.
        /// </summary>
        public virtual string FileName { get; set; }

        public override string ToUriString()
        {
            return string.Format("{0}://{1}#{2}", UriScheme, Uri.EscapeDataString(FileName ?? ""), Hash);
        }
    }
}
