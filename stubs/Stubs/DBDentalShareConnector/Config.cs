// Replacement for the maker's DBDentalShareConnector library (not to be had): the connector's
// settings object.
namespace DBDentalShareConnector
{
    public static class Config
    {
        public static DentalShareSettings ApplicationSettings { get; } = new DentalShareSettings();
    }
}
