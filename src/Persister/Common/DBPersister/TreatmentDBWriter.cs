using DentalDB.DataAccess;
using DentalDB.DataAccess.Model.Treatment;

namespace DentalDB.Persister.Common.DBPersister
{
    /// <summary>
    /// Writes an order with its tooth works and values to the database: a new order (RecordId 0)
    /// is inserted and gets its id, a stored one is updated; one with tray number 0, new or stored,
    /// gets the next free tray number of its day (before its folder and project file are named after it).
    /// </summary>
    public class TreatmentDBWriter : ITreatmentPersister
    {
        private static readonly TreatmentDBWriter _instance = new TreatmentDBWriter();

        public static ITreatmentPersister GetInstance()
        {
            return _instance;
        }

        public void Save(Treatment treatment)
        {
            if (treatment.TrayNo == 0)
            {
                treatment.TrayNo = DAOFactory.TreatmentDAO.GetNextTrayNo(treatment.Date, treatment.Practice == null ? 0 : treatment.Practice.Id.LaboratoryId);
            }
            NHibernate.ISession session = HibernateUtil.Instance.GetSession();
            NHibernate.ITransaction transaction = session.BeginTransaction();
            try
            {
                session.SaveOrUpdate(treatment);
                transaction.Commit();
                foreach (var parameter in treatment.TreatmentParameterList)
                {
                    parameter.IsPersisted = true;
                }
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
            finally
            {
                HibernateUtil.Instance.CloseSession();
            }
        }
    }
}
