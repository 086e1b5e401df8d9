using DentalDB.Import.Common;

namespace DentalDB.ScanImport02
{
    /// <summary>
    /// The notification list of the 3M import ("ScanImport02").
    /// </summary>
    public class ThreeMNotificationController : AImportNotificationController
    {
        public override string ScanImportName
        {
            get { return "3M"; }
        }

        protected override string GetImporterId()
        {
            return "ScanImport02";
        }
    }
}
