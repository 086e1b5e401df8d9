// Replacement for the maker's DentalConfig library (not to be had): the sign, seen by other
// processes, that a dental program is running.
using System.Threading;
using System.Windows;

namespace DentalConfig
{
    /// <summary>
    /// While a program runs it holds a named mutex ("DentalDB.DAccess"), so that other programs of
    /// the maker and their installers can see that it uses its data; the shutdown notice releases it.
    /// </summary>
    public static class DAccessSynchronizer
    {
        public const string MutexName = "DentalDB.DAccess";

        private static readonly object _lock = new object();
        private static Mutex _mutex;

        /// <summary>
        /// Creates the mutex once; it is released when the application exits.
        /// </summary>
        public static void InitMutexOnce(Application application)
        {
            lock (_lock)
            {
                if (_mutex != null)
                {
                    return;
                }
                _mutex = new Mutex(false, MutexName);
            }
            application.Exit += (sender, e) => ApplicationShutdownInfo();
        }

        /// <summary>
        /// Tells that the program ends: the mutex is released. A second call does nothing.
        /// </summary>
        public static void ApplicationShutdownInfo()
        {
            lock (_lock)
            {
                if (_mutex != null)
                {
                    _mutex.Dispose();
                    _mutex = null;
                }
            }
        }
    }
}
