using DentalDB.DataAccess.Model.Treatment;

namespace DentalDB.Persister.Common
{
    /// <summary>
    /// Writes an order to a store.
    /// </summary>
    public interface ITreatmentPersister
    {
        void Save(Treatment treatment);
    }
}
