using System;

namespace DentalDB.DataAccess.Model
{
    /// <summary>
    /// A material configuration that a DentalShare user published; its content is kept in the
    /// configuration cache.
    /// </summary>
    public class WorkParamsInfoDentalShare : WorkParamsInfo
    {
        public const string UriScheme = "dentalshare";

        public virtual string Username { get; set; }

        public virtual string DisplayName { get; set; }

        public override string ToUriString()
        {
            return string.Format("{0}://{1}/{2}#{3}", UriScheme, Uri.EscapeDataString(Username ?? ""),
                Uri.EscapeDataString(DisplayName ?? ""), Hash);
        }

        public override string HistoryId
        {
            get { return Username + "_" + DisplayName; }
        }
    }
}
