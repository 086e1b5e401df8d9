using DentalDB.DataAccess.Model;

namespace DentalDB.DataAccess.DAO
{
    public class WorkParamsInfoDAO : GenericDAO<WorkParamsInfo, long>
    {
        /// <summary>
        /// The material configuration of that DentalShare user stored last, or null.
        /// </summary>
        public WorkParamsInfo GetLatestForUser(string username)
        {
            return Query(session => session.CreateQuery("from WorkParamsInfoDentalShare w where w.Username = :username order by w.Date desc, w.Id desc")
                .SetParameter("username", username)
                .SetMaxResults(1).UniqueResult<WorkParamsInfo>());
        }
    }
}
