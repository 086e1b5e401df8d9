// Replacement for the maker's DentalConfig library (not to be had): retries of file operations that
// may meet a locked file.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DentalConfig.Utils
{
    public static class DelegateHelper
    {
        private const int Tries = 5;
        private const int PauseMs = 200;

        /// <summary>
        /// Runs the action until it completes without an exception, at most five times with a short
        /// pause between the tries; the last exception comes back in a failed result.
        /// </summary>
        public static OpResult ExecuteActionUntilCompleteOrTriesExceeded(Action action, string operationName)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return OpResult.FromSuccess();
                }
                catch (Exception ex)
                {
                    if (attempt >= Tries)
                    {
                        return OpResult.FromException(new InvalidOperationException(operationName + ": " + ex.Message, ex));
                    }
                }
                Thread.Sleep(PauseMs);
            }
        }

        /// <summary>
        /// <see cref="ExecuteActionUntilCompleteOrTriesExceeded"/> on a worker thread.
        /// </summary>
        public static Task<OpResult> ExecuteActionUntilCompleteOrTriesExceededAsync(Action action, string operationName)
        {
            return Task.Run(() => ExecuteActionUntilCompleteOrTriesExceeded(action, operationName));
        }
    }
}
