using System;
using NHibernate;
using NHibernate.Cfg;

namespace ProjectBase.NHibernate
{
    /// <summary>
    /// Holds the one session that every repository shares. The program keeps it open while it
    /// runs, so the entities loaded at start stay attached to it.
    /// </summary>
    public class NHibernateSessionManager : Domain.PersistenceSupport.ISessionManager
    {
        public static ISession Session { get; private set; }

        /// <summary>
        /// Sets the session up once at start, from the hibernate-configuration section of the
        /// program's configuration file (connection, dialect, driver and mapping assemblies).
        /// </summary>
        public static void Init()
        {
            Session = new Configuration().Configure().BuildSessionFactory().OpenSession();
        }

        public IDisposable BeginTransaction()
        {
            return Session.BeginTransaction();
        }

        public void CommitTransaction()
        {
            Session.GetCurrentTransaction().Commit();
        }
    }
}
