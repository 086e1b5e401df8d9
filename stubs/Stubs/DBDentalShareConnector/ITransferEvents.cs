// Replacement for the maker's DBDentalShareConnector library (not to be had): where the
// taking-over of received transfers reports to.
namespace DBDentalShareConnector
{
    internal interface ITransferEvents
    {
        void OnImported(DentalProjectImportedEventArgs e);

        void OnConflict(DentalProjectConflictResolvingRequiredEventArgs e);

        void OnFailed(DentalProjectImportFailedEventArgs e);
    }
}
