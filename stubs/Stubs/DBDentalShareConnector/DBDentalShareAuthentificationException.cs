// Replacement for the maker's DBDentalShareConnector library (not to be had): the login was
// refused.
using System;

namespace DBDentalShareConnector
{
    public class DBDentalShareAuthentificationException : Exception
    {
        public DBDentalShareAuthentificationException(string message)
            : base(message)
        {
        }
    }
}
