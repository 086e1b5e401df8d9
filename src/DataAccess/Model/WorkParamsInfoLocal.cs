using System;
using System.IO;
using DentalDB.DentalObjects.Utils;

namespace DentalDB.DataAccess.Model
{
    /// <summary>
    /// A material configuration read from a file of this computer.
    /// </summary>
    public class WorkParamsInfoLocal : WorkParamsInfo
    {
        public virtual string FullFileName { get; set; }

        public override string ToUriString()
        {
            return new Uri(Path.GetFullPath(FullFileName)).AbsoluteUri;
        }

        public override string HistoryId
        {
            get { return Path.GetFileNameWithoutExtension(FullFileName); }
        }

        /// <summary>
        /// The cached content of this hash, else the file as it is now.
        /// </summary>
        public override byte[] GetContent()
        {
            byte[] content = base.GetContent();
            if (content == null && File.Exists(FullFileName))
            {
                content = File.ReadAllBytes(FullFileName);
            }
            return content;
        }
    }
}
