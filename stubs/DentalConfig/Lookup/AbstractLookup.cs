// Replacement for the maker's DentalConfig library (not to be had): a source of configuration
// values by key.
namespace DentalConfig.Lookup
{
    public abstract class AbstractLookup
    {
        /// <summary>
        /// The value of the key, null when the key is unknown.
        /// </summary>
        public abstract string Lookup(string key);
    }
}
