using System;

namespace DentalDB.Import.Common
{
    /// <summary>
    /// A project file that arrived in a watched folder.
    /// </summary>
    public class ProjectArrivedEventArgs : EventArgs
    {
        public ProjectArrivedEventArgs(string projectFileName)
        {
            ProjectFileName = projectFileName;
        }

        public string ProjectFileName { get; private set; }
    }
}
