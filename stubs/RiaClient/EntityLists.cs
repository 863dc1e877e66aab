// Stand-in for the .NET RIA Services client (System.Windows.Ria.Data), which can't be had here:
// the entity lists, their container and the association collection and reference, with only the
// members that src/Web calls.
namespace System.Windows.Ria.Data
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    public enum EntityListOperations
    {
        None = 0
    }

    /// <summary>
    /// The loaded entities of one type. Loads may merge into it from a background thread, so it
    /// is read through a snapshot.
    /// </summary>
    public sealed class EntityList<T> : IEnumerable<T>, INotifyCollectionChanged where T : Entity
    {
        private readonly List<T> _entities = new List<T>();
        private readonly EntityContainer _container;
        private readonly EntityListOperations _operations;

        internal EntityList(EntityContainer container, EntityListOperations operations)
        {
            this._container = container;
            this._operations = operations;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Adds the arrivals whose GetIdentity() is not here yet; an entity already here is kept
        /// and the arrival dropped. All of one load is in before the first event is raised.
        /// </summary>
        internal void Merge(IEnumerable<T> arrivals)
        {
            var added = new List<KeyValuePair<T, int>>();
            lock (this._entities)
            {
                foreach (T entity in arrivals)
                {
                    object identity = entity.GetIdentity();
                    if (!this._entities.Any(e => object.Equals(e.GetIdentity(), identity)))
                    {
                        entity.Container = this._container;
                        entity.Operations = this._operations;
                        added.Add(new KeyValuePair<T, int>(entity, this._entities.Count));
                        this._entities.Add(entity);
                    }
                }
            }
            foreach (KeyValuePair<T, int> entry in added)
            {
                this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, entry.Key, entry.Value));
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (this._entities)
            {
                return this._entities.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// Holds one EntityList per entity type.
    /// </summary>
    public abstract class EntityContainer
    {
        private readonly Dictionary<Type, object> _lists = new Dictionary<Type, object>();

        protected void CreateEntityList<T>(EntityListOperations operations) where T : Entity
        {
            this._lists[typeof(T)] = new EntityList<T>(this, operations);
        }

        public EntityList<T> GetEntityList<T>() where T : Entity
        {
            return (EntityList<T>)this._lists[typeof(T)];
        }
    }

    /// <summary>
    /// The many side of an association: the entities added to it, then the loaded entities of its
    /// parent's context that the filter matches. It is live: matching entities that are loaded
    /// later appear, with a collection-change event.
    /// </summary>
    public sealed class EntityCollection<T> : IEnumerable<T>, INotifyCollectionChanged where T : Entity
    {
        private readonly Entity _parent;
        private readonly Func<T, bool> _filter;
        private readonly Action<T> _attach;
        private readonly Action<T> _detach;
        private readonly List<T> _added = new List<T>();
        private EntityList<T> _source;
        private bool _busy;

        public EntityCollection(Entity parent, string memberName, Func<T, bool> filter, Action<T> attach, Action<T> detach)
        {
            this._parent = parent;
            this._filter = filter;
            this._attach = attach;
            this._detach = detach;
            this.Source();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Calls attach once. The calls back into Add that the entity's setter makes meanwhile
        /// end at once, as does adding an entity that is already here.
        /// </summary>
        public void Add(T entity)
        {
            if (this._busy || this.Contains(entity))
            {
                return;
            }
            this._busy = true;
            try
            {
                this._attach(entity);
                this._added.Add(entity);
            }
            finally
            {
                this._busy = false;
            }
            this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, entity));
        }

        public void Remove(T entity)
        {
            if (this._busy || !this.Contains(entity))
            {
                return;
            }
            this._busy = true;
            try
            {
                this._detach(entity);
                this._added.Remove(entity);
            }
            finally
            {
                this._busy = false;
            }
            this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, entity));
        }

        public IEnumerator<T> GetEnumerator()
        {
            EntityList<T> source = this.Source();
            IEnumerable<T> loaded = source == null ? Enumerable.Empty<T>() : source.Where(e => this._filter(e) && !this._added.Contains(e));
            return this._added.Concat(loaded).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// The list of T in the context that the parent was loaded into, watched from the first
        /// time the parent is seen there.
        /// </summary>
        private EntityList<T> Source()
        {
            if (this._source == null && this._parent.Container != null)
            {
                this._source = this._parent.Container.GetEntityList<T>();
                this._source.CollectionChanged += this.OnSourceChanged;
            }
            return this._source;
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (T entity in e.NewItems)
            {
                if (this._filter(entity) && !this._added.Contains(entity))
                {
                    this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, entity));
                }
            }
        }
    }

    /// <summary>
    /// The one side of an association: the entity assigned to it, or while none is, the loaded
    /// entity of its parent's context that the filter matches.
    /// </summary>
    public sealed class EntityRef<T> where T : Entity
    {
        private readonly Entity _parent;
        private readonly Func<T, bool> _filter;
        private T _entity;

        public EntityRef(Entity parent, string memberName, Func<T, bool> filter)
        {
            this._parent = parent;
            this._filter = filter;
        }

        public T Entity
        {
            get
            {
                if (this._entity != null || this._parent.Container == null)
                {
                    return this._entity;
                }
                return this._parent.Container.GetEntityList<T>().FirstOrDefault(this._filter);
            }
            set
            {
                this._entity = value;
            }
        }
    }
}
