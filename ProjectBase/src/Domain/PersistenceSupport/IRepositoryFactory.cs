/*
 * Hands out the default repository of an entity type, by Id type.
 */
namespace ProjectBase.Domain.PersistenceSupport
{
    public interface IRepositoryFactory
    {
        IRepository<T> GetDefaultRepository<T>();

        IRepositoryWithTypedId<T, TId> GetDefaultRepositoryWithTypedId<T, TId>();
    }
}
