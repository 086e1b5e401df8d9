// Replacement for the maker's DentalConfig library (not to be had): exception text helpers.
using System;
using System.Text;

namespace DentalConfig.Utils
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// The messages of the exception and of all its inner exceptions, one a line.
        /// </summary>
        public static string GetExceptionMessageIncludingInnerExceptions(this Exception exception)
        {
            StringBuilder text = new StringBuilder();
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                if (text.Length > 0)
                {
                    text.AppendLine();
                }
                text.Append(current.Message);
            }
            return text.ToString();
        }
    }
}
