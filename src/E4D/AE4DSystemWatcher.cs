using System;
using DentalDB.Import.Common;

namespace DentalDB.E4D
{
    /// <summary>
    /// Watches the E4D folder for cases.
    /// </summary>
    public abstract class AE4DSystemWatcher : AProjectFileWatcher<E4DProjectArrivedEventArgs>
    {
        protected AE4DSystemWatcher(string watchDir)
            : base(watchDir)
        {
        }

        public event EventHandler<E4DProjectArrivedEventArgs> E4DProjectArrived
        {
            add { ProjectArrived += value; }
            remove { ProjectArrived -= value; }
        }

        /// <summary>
        /// Reports the cases already in the folder, then watches it.
        /// </summary>
        public void ImportE4DProjects()
        {
            Start();
        }

        protected override E4DProjectArrivedEventArgs CreateEventArgs(string projectFileName)
        {
            return new E4DProjectArrivedEventArgs(projectFileName);
        }
    }
}
