using DentalDB.Import.Common;

namespace DentalDB.E4D
{
    /// <summary>
    /// An E4D summary file that arrived in the watched folder.
    /// </summary>
    public class E4DProjectArrivedEventArgs : ProjectArrivedEventArgs
    {
        public E4DProjectArrivedEventArgs(string projectFileName)
            : base(projectFileName)
        {
        }
    }
}
