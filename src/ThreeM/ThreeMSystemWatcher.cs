using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DentalDB.ThreeM
{
    /// <summary>
    /// Watches for 3M cases: case files (*.xml) in case folders, or, in direct mode, files with the
    /// given extensions in the watched folder itself.
    /// </summary>
    public class ThreeMSystemWatcher : A3MSystemWatcher
    {
        private readonly IList<string> _directModeExtensions;

        /// <param name="directModeExtensions">null for case folders.</param>
        public ThreeMSystemWatcher(string watchDir, IList<string> directModeExtensions)
            : base(watchDir)
        {
            _directModeExtensions = directModeExtensions;
        }

        protected override bool IsProjectFile(string file)
        {
            string extension = Path.GetExtension(file);
            if (_directModeExtensions != null)
            {
                return Depth(file) == 0 && _directModeExtensions.Any(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase));
            }
            return Depth(file) == 1 && string.Equals(extension, ".xml", StringComparison.OrdinalIgnoreCase);
        }
    }
}
