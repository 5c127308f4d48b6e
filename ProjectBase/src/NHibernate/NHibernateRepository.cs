/*
 * These repositories run every query, save and delete on the single static session of
 * NHibernateSessionManager, so all of them share its cache and its transactions. The int-Id form
 * only fixes TId to int.
 */
using System.Collections.Generic;
using ProjectBase.Domain.PersistenceSupport;

namespace ProjectBase.NHibernate
{
    public class NHibernateRepository<T> : NHibernateRepositoryWithTypedId<T, int>, IRepository<T>
    {
    }

    /// <summary>
    /// Works on the session that NHibernateSessionManager holds.
    /// </summary>
    public class NHibernateRepositoryWithTypedId<T, TId> : IRepositoryWithTypedId<T, TId>
    {
        public virtual ISessionManager SessionManager
        {
            // Each get returns a new manager, yet every one works on the same static session.
            get { return new NHibernateSessionManager(); }
        }

        public virtual IList<T> GetAll()
        {
            return NHibernateSessionManager.Session.CreateCriteria(typeof(T)).List<T>();
        }

        public virtual T SaveOrUpdate(T entity)
        {
            NHibernateSessionManager.Session.SaveOrUpdate(entity);
            return entity;
        }

        public virtual void Delete(T entity)
        {
            NHibernateSessionManager.Session.Delete(entity);
        }
    }
}
