using DentalDB.Import.Common;

namespace DentalDB.ScanImport03
{
    /// <summary>
    /// The notification list of the TRIOS import ("ScanImport03").
    /// </summary>
    public class TriosNotificationController : AImportNotificationController
    {
        public override string ScanImportName
        {
            get { return "TRIOS"; }
        }

        protected override string GetImporterId()
        {
            return "ScanImport03";
        }
    }
}
