using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ProjectBase.Domain.DomainModel
{
    /// <summary>
    /// The editable list of one entity type that the views bind to. It remembers the stored
    /// entities removed since the last save, and whether anything changed since then.
    /// </summary>
    public class EntitiesContainer<T> : ObservableCollection<T> where T : Entity
    {
        private readonly List<T> _removePendingEntities = new List<T>();

        public EntitiesContainer(IEnumerable<T> entities) : base(entities)
        {
            foreach (var entity in this)
                subscribe(entity);
        }

        /// <summary>
        /// The entities in the list, stored and new.
        /// </summary>
        public IEnumerable<T> PersistentEntities
        {
            get { return this; }
        }

        public ObservableCollection<T> PersistentEntitiesObservableCollection
        {
            get { return this; }
        }

        /// <summary>
        /// The stored entities removed since the last save; a new entity removed before saving is
        /// simply dropped.
        /// </summary>
        public IEnumerable<T> RemovePendingEntities
        {
            get { return _removePendingEntities; }
        }

        /// <summary>
        /// True after an entity was added or removed, or a property of a listed entity changed,
        /// since the last ApplyChanges.
        /// </summary>
        public bool IsModified { get; private set; }

        /// <summary>
        /// Called once the changes are saved.
        /// </summary>
        public void ApplyChanges()
        {
            _removePendingEntities.Clear();
            IsModified = false;
        }

        protected override void InsertItem(int index, T item)
        {
            subscribe(item);
            base.InsertItem(index, item);
            IsModified = true;
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            if (item is INotifyPropertyChanged notifying)
                notifying.PropertyChanged -= entity_PropertyChanged;
            if (!item.IsTransient())
                _removePendingEntities.Add(item);
            base.RemoveItem(index);
            IsModified = true;
        }

        private void subscribe(T entity)
        {
            if (entity is INotifyPropertyChanged notifying)
                notifying.PropertyChanged += entity_PropertyChanged;
        }

        private void entity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsModified = true;
        }
    }
}
