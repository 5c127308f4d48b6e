/*
 * A single shared factory hands out a new NHibernate-backed repository on each call. The instance
 * is held in a static field of a nested class, created on first access, and the private
 * constructor keeps other code from making more instances.
 */
using ProjectBase.Domain.PersistenceSupport;
using ProjectBase.NHibernate;

namespace TransportView.Core.Data
{
	public class NHibernateRepositoryFactory : IRepositoryFactory
	{
		private NHibernateRepositoryFactory()
		{
		}

		public static NHibernateRepositoryFactory Instance
		{
			get { return Nested.NHibernateRepositoryFactory; }
		}

		public IRepository<T> GetDefaultRepository<T>()
		{
			return new NHibernateRepository<T>();
		}

		public IRepositoryWithTypedId<T, TId> GetDefaultRepositoryWithTypedId<T, TId>()
		{
			return new NHibernateRepositoryWithTypedId<T, TId>();
		}

		private class Nested
		{
			static internal readonly NHibernateRepositoryFactory NHibernateRepositoryFactory =
				new NHibernateRepositoryFactory();
		}
	}
}
