using System.Collections.Generic;

namespace ProjectBase.Domain.PersistenceSupport
{
    /// <summary>
    /// A repository of entities with an int Id.
    /// </summary>
    public interface IRepository<T> : IRepositoryWithTypedId<T, int>
    {
    }

    public interface IRepositoryWithTypedId<T, TId>
    {
        /// <summary>
        /// The transactions of the session this repository works on.
        /// </summary>
        ISessionManager SessionManager { get; }

        IList<T> GetAll();

        T SaveOrUpdate(T entity);

        void Delete(T entity);
    }

    public interface ISessionManager
    {
        /// <summary>
        /// Disposing what this returns rolls back the transaction unless it was committed.
        /// </summary>
        System.IDisposable BeginTransaction();

        void CommitTransaction();
    }
}
