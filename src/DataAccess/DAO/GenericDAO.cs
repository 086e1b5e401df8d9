using System;
using NHibernate;

namespace DentalDB.DataAccess.DAO
{
    /// <summary>
    /// Reads and writes one entity type; each call runs in its own session (and transaction).
    /// </summary>
    public class GenericDAO<T, TId> where T : class
    {
        /// <summary>
        /// The item with the given id, or null.
        /// </summary>
        public virtual T GetItem(TId id)
        {
            try
            {
                return HibernateUtil.Instance.GetSession().Get<T>(id);
            }
            finally
            {
                HibernateUtil.Instance.CloseSession();
            }
        }

        public void Save(T item)
        {
            InTransaction(session => session.Save(item));
        }

        public void Update(T item)
        {
            InTransaction(session => session.Update(item));
        }

        public void Delete(T item)
        {
            InTransaction(session => session.Delete(item));
        }

        /// <summary>
        /// Runs the work in a transaction of a new session; on failure the transaction is rolled
        /// back and the exception passed on.
        /// </summary>
        protected static void InTransaction(Action<ISession> work)
        {
            ISession session = HibernateUtil.Instance.GetSession();
            ITransaction transaction = null;
            try
            {
                transaction = session.BeginTransaction();
                work(session);
                transaction.Commit();
            }
            catch
            {
                if (transaction != null && transaction.IsActive)
                {
                    transaction.Rollback();
                }
                throw;
            }
            finally
            {
                HibernateUtil.Instance.CloseSession();
            }
        }

        protected static TResult Query<TResult>(Func<ISession, TResult> query)
        {
            try
            {
                return query(HibernateUtil.Instance.GetSession());
            }
            finally
            {
                HibernateUtil.Instance.CloseSession();
            }
        }
    }
}
