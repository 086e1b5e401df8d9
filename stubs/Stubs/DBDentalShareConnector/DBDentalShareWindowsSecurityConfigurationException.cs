// Replacement for the maker's DBDentalShareConnector library (not to be had): the login failed for
// a security setting of this computer (the share folder cannot be reached).
using System;

namespace DBDentalShareConnector
{
    public class DBDentalShareWindowsSecurityConfigurationException : Exception
    {
        public DBDentalShareWindowsSecurityConfigurationException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
