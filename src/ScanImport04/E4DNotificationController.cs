using DentalDB.Import.Common;

namespace DentalDB.ScanImport04
{
    /// <summary>
    /// The notification list of the E4D import ("ScanImport04").
    /// </summary>
    public class E4DNotificationController : AImportNotificationController
    {
        public override string ScanImportName
        {
            get { return "E4D"; }
        }

        protected override string GetImporterId()
        {
            return "ScanImport04";
        }
    }
}
