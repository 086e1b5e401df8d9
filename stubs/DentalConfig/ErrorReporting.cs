// Replacement for the maker's DentalConfig library (not to be had): error reporting, here
// writing the error to the trace listeners.
using System;
using System.Diagnostics;

namespace DentalConfig
{
    public static class ErrorReporting
    {
        public static void HandleException(Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }
    }
}
