using DentalDB.DataAccess.Model.Treatment;

namespace DentalDB.Import.Common
{
    /// <summary>
    /// Shows an imported job to the user.
    /// </summary>
    public interface ITreatmentPresenter
    {
        bool SetTreatment(Treatment treatment);
    }
}
