using DentalDB.Import.Common;

namespace DentalDB.ScanImportDP
{
    /// <summary>
    /// The notification list of the Dental project import ("ScanImportDP").
    /// </summary>
    public class DentalProjectNotificationController : AImportNotificationController
    {
        public override string ScanImportName
        {
            get { return "Dental project"; }
        }

        protected override string GetImporterId()
        {
            return "ScanImportDP";
        }
    }
}
