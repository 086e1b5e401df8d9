using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System.IO;

namespace DentalDB
{
    /// <summary>
    /// File lock used by a log4net file appender.
    /// </summary>
    public class DelayedLock : FileAppender.MinimalLock
    {
        public override Stream AcquireLock()
        {
            //If the current threshold is off, don't acquire the lock. 
            if (this.CurrentAppender.Threshold == Level.Off)
            {
                // With logging off, no stream is returned, so the log file is never opened or
                // created.
                return null;
            }

            else return base.AcquireLock();
        }
    }
}
