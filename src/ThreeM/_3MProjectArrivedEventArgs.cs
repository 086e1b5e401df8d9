using DentalDB.Import.Common;

namespace DentalDB.ThreeM
{
    /// <summary>
    /// A 3M case file that arrived in the watched folder.
    /// </summary>
    public class _3MProjectArrivedEventArgs : ProjectArrivedEventArgs
    {
        public _3MProjectArrivedEventArgs(string projectFileName)
            : base(projectFileName)
        {
        }
    }
}
