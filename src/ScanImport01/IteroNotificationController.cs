using DentalDB.Import.Common;

namespace DentalDB.ScanImport01
{
    /// <summary>
    /// The notification list of the iTero import ("ScanImport01").
    /// </summary>
    public class IteroNotificationController : AImportNotificationController
    {
        public override string ScanImportName
        {
            get { return "iTero"; }
        }

        protected override string GetImporterId()
        {
            return "ScanImport01";
        }
    }
}
