using System;
using DentalDB.DataAccess.Model.Treatment;
using NHibernate;

namespace DentalDB.DataAccess.DAO
{
    public class TreatmentDAO : GenericDAO<Treatment, long>
    {
        /// <summary>
        /// The stored order; for a missing row the exception's InnerException is NHibernate's
        /// "No row with the given identifier exists".
        /// </summary>
        public override Treatment GetItem(long id)
        {
            try
            {
                return HibernateUtil.Instance.GetSession().Load<Treatment>(id);
            }
            catch (ObjectNotFoundException ex)
            {
                throw new HibernateException("Treatment " + id + " could not be loaded", ex);
            }
            finally
            {
                HibernateUtil.Instance.CloseSession();
            }
        }

        /// <summary>
        /// The order with the latest date, or null.
        /// </summary>
        public Treatment GetNewest()
        {
            return Query(session => session.CreateQuery("from Treatment t order by t.Date desc, t.RecordId desc").SetMaxResults(1).UniqueResult<Treatment>());
        }

        /// <summary>
        /// The order with the given project GUID, or null.
        /// </summary>
        public Treatment GetTreatmentByProjectGUID(Guid projectGuid)
        {
            return Query(session => session.CreateQuery("from Treatment t where t.ProjectGUID = :guid")
                .SetParameter("guid", projectGuid).SetMaxResults(1).UniqueResult<Treatment>());
        }

        /// <summary>
        /// The order imported under the given order id, or null.
        /// </summary>
        public Treatment GetTreatmentByImportedOrderId(string importedOrderId)
        {
            return Query(session => session.CreateQuery("from Treatment t where t.ImportedOrderId = :orderId")
                .SetParameter("orderId", importedOrderId).SetMaxResults(1).UniqueResult<Treatment>());
        }

        /// <summary>
        /// Whether an order of that laboratory has that date and tray number; its id goes to recordId.
        /// </summary>
        public bool TreatmentExists(DateTime date, long trayNo, int laboratoryId, ref long recordId)
        {
            long? id = Query(session => session.CreateQuery("select t.RecordId from Treatment t where t.Date = :date and t.TrayNo = :trayNo and t.Practice.Id.LaboratoryId = :labId")
                .SetParameter("date", date).SetParameter("trayNo", trayNo).SetParameter("labId", laboratoryId).SetMaxResults(1).UniqueResult<long?>());
            if (id.HasValue)
            {
                recordId = id.Value;
            }
            return id.HasValue;
        }

        /// <summary>
        /// The next free tray number of that day in that laboratory: one above its highest.
        /// </summary>
        public long GetNextTrayNo(DateTime date, int laboratoryId)
        {
            long? highest = Query(session => session.CreateQuery("select max(t.TrayNo) from Treatment t where t.Date >= :day and t.Date < :nextDay and t.Practice.Id.LaboratoryId = :labId")
                .SetParameter("day", date.Date).SetParameter("nextDay", date.Date.AddDays(1)).SetParameter("labId", laboratoryId).UniqueResult<long?>());
            return (highest ?? 0) + 1;
        }

        public void UpdateDentalshareStatus(Guid projectGuid, string status)
        {
            InTransaction(session => session.CreateQuery("update Treatment t set t.DentalshareStatus = :status where t.ProjectGUID = :guid")
                .SetParameter("status", status).SetParameter("guid", projectGuid).ExecuteUpdate());
        }
    }
}
