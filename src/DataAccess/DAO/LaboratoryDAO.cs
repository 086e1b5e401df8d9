/*
 * Lists all laboratories sorted by id, or those whose name matches exactly. Each query runs in its
 * own session and may return an empty list.
 */
using System.Collections.Generic;
using DentalDB.DataAccess.Model;

namespace DentalDB.DataAccess.DAO
{
    public class LaboratoryDAO : GenericDAO<Laboratory, int>
    {
        public IList<Laboratory> GetAll()
        {
            return Query(session => session.CreateQuery("from Laboratory l order by l.LaboratoryId").List<Laboratory>());
        }

        public IList<Laboratory> FindByName(string name)
        {
            return Query(session => session.CreateQuery("from Laboratory l where l.LaboratoryName = :name")
                .SetParameter("name", name).List<Laboratory>());
        }
    }
}
