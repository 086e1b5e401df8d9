using System;
using DentalDB.Import.Common;

namespace DentalDB.ThreeM
{
    /// <summary>
    /// Watches the 3M folder; which files are cases depends on the import mode.
    /// </summary>
    public abstract class A3MSystemWatcher : AProjectFileWatcher<_3MProjectArrivedEventArgs>
    {
        protected A3MSystemWatcher(string watchDir)
            : base(watchDir)
        {
        }

        public event EventHandler<_3MProjectArrivedEventArgs> _3MProjectArrived
        {
            add { ProjectArrived += value; }
            remove { ProjectArrived -= value; }
        }

        /// <summary>
        /// Reports the cases already in the folder, then watches it.
        /// </summary>
        public void Import3MProjects()
        {
            Start();
        }

        protected override _3MProjectArrivedEventArgs CreateEventArgs(string projectFileName)
        {
            return new _3MProjectArrivedEventArgs(projectFileName);
        }
    }
}
