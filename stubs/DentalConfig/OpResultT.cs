// Replacement for the maker's DentalConfig library (not to be had): the result of an operation that
// returns a value or reports failure as error messages.
using System;

namespace DentalConfig
{
    /// <summary>
    /// An <see cref="OpResult"/> that carries the operation's value on success.
    /// </summary>
    public class OpResult<T> : OpResult
    {
        internal OpResult(T result, string error, Exception exception)
            : base(error, exception)
        {
            Result = result;
        }

        public T Result { get; private set; }

        internal static new OpResult<T> FromException(Exception exception)
        {
            return new OpResult<T>(default(T), exception.Message, exception);
        }
    }
}
