// Replacement for the maker's DBDentalShareConnector library (not to be had): a material
// configuration published on DentalShare.
namespace DBDentalShareConnector
{
    public class WorkParamsDescriptor
    {
        public string Username { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// SHA-256 of the configuration's content, lower-case hex.
        /// </summary>
        public string Hash_SHA256 { get; set; }

        /// <summary>
        /// SHA-256 of the file as published; the content is delivered unchanged, so it equals
        /// <see cref="Hash_SHA256"/>.
        /// </summary>
        public string Hash_SHA256Raw { get; set; }

        public string FileName { get; set; }
    }
}
