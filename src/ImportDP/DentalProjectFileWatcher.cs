using System;
using System.IO;
using DentalDB.Import.Common;

namespace DentalDB.ImportDP
{
    /// <summary>
    /// Watches the dental-project auto-import folder for <c>.dentalProject</c> files (in it or in a
    /// project folder below it).
    /// </summary>
    public class DentalProjectFileWatcher : AProjectFileWatcher<ProjectArrivedEventArgs>
    {
        public DentalProjectFileWatcher(string watchDir)
            : base(watchDir)
        {
        }

        protected override bool IsProjectFile(string file)
        {
            return string.Equals(Path.GetExtension(file), KnownExtensions.DentalProjectExtension, StringComparison.OrdinalIgnoreCase);
        }

        protected override ProjectArrivedEventArgs CreateEventArgs(string projectFileName)
        {
            return new ProjectArrivedEventArgs(projectFileName);
        }
    }
}
