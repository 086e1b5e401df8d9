using System;

namespace DentalDB.DentalObjects
{
    /// <summary>
    /// Which TRIOS files are imported (setting <c>ScanImport03ImportMode</c> and the watch folders' modes).
    /// </summary>
    [Flags]
    public enum ScanImport03ImportMode
    {
        None = 0,
        /// <summary>Order files (*.3ox) in case folders.</summary>
        Project = 1,
        /// <summary>Order archives (*.3oxz).</summary>
        Archive = 2
    }
}
