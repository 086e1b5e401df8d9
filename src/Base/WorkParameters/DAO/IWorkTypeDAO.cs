using System.Collections.Generic;
using DentalDB.Base.WorkParameters.Model;

namespace DentalDB.Base.WorkParameters.DAO
{
    /// <summary>
    /// The work types of a material configuration.
    /// </summary>
    public interface IWorkTypeDAO
    {
        /// <summary>
        /// The work type of that short name, or null.
        /// </summary>
        WorkType GetItem(string shortName);

        IList<WorkType> GetItems();
    }
}
