using DentalDB.Base.WorkParameters.Model;

namespace DentalDB.Base.WorkParameters.DAO
{
    /// <summary>
    /// The work types of a material configuration.
    /// </summary>
    public class WorkTypeDAO : ItemDAO<WorkType>, IWorkTypeDAO
    {
        public WorkTypeDAO() : base(w => w.ShortName)
        {
        }
    }
}
