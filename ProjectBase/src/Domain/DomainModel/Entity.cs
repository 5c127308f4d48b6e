namespace ProjectBase.Domain.DomainModel
{
    /// <summary>
    /// Base of every stored entity. Members are virtual so NHibernate can proxy them.
    /// </summary>
    public abstract class Entity
    {
        /// <summary>
        /// Set by NHibernate when the entity is stored; 0 until then.
        /// </summary>
        public virtual int Id { get; protected set; }

        public virtual bool IsTransient()
        {
            return Id == 0;
        }
    }
}
