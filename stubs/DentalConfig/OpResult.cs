// Replacement for the maker's DentalConfig library (not to be had): the result of an operation that
// reports failure as error messages instead of exceptions.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace DentalConfig
{
    /// <summary>
    /// Success, or the errors of a failed operation. An error is a translation key or a text that is
    /// already translated; <see cref="GetErrorMessage"/> translates the keys.
    /// </summary>
    public class OpResult
    {
        private readonly List<string> _errors = new List<string>();
        private readonly Exception _exception;

        protected OpResult(string error, Exception exception)
        {
            if (error != null)
            {
                _errors.Add(error);
            }
            _exception = exception;
        }

        public bool Success
        {
            get { return _errors.Count == 0; }
        }

        public static OpResult FromSuccess()
        {
            return new OpResult(null, null);
        }

        public static OpResult FromError(string errorOrKey)
        {
            return new OpResult(errorOrKey ?? "", null);
        }

        /// <summary>
        /// A failed result that keeps the exception, so that <see cref="ThrowFirstError"/> throws it again.
        /// </summary>
        internal static OpResult FromException(Exception exception)
        {
            return new OpResult(exception.Message, exception);
        }

        public static OpResult<T> FromSuccess<T>(T result)
        {
            return new OpResult<T>(result, null, null);
        }

        public static OpResult<T> FromError<T>(string errorOrKey)
        {
            return new OpResult<T>(default(T), errorOrKey ?? "", null);
        }

        /// <summary>
        /// The errors, translated where they are keys, one a line; empty on success.
        /// </summary>
        public string GetErrorMessage()
        {
            return string.Join(Environment.NewLine, _errors.ConvertAll(error => ConfigBase.Translation[error]));
        }

        /// <summary>
        /// Throws the exception of the failure, or an InvalidOperationException with its message;
        /// does nothing on success.
        /// </summary>
        public void ThrowFirstError()
        {
            if (_exception != null)
            {
                ExceptionDispatchInfo.Capture(_exception).Throw();
            }
            if (!Success)
            {
                throw new InvalidOperationException(ConfigBase.Translation[_errors[0]]);
            }
        }
    }
}
