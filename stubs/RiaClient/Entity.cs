// Stand-in for the .NET RIA Services client (System.Windows.Ria.Data), which can't be had here:
// the entity base class and its keys, with only the members that src/Web calls.
namespace System.Windows.Ria.Data
{
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Base of the generated entities: validates a new value with the property's DataAnnotations
    /// and raises the change events. An entity that sits in a list created with
    /// EntityListOperations.None refuses every change.
    /// </summary>
    public abstract class Entity : INotifyPropertyChanging, INotifyPropertyChanged
    {
        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The container and the operations of the list this entity was loaded into; the
        /// container is null while it is in none.
        /// </summary>
        internal EntityContainer Container;
        internal EntityListOperations Operations;

        public virtual object GetIdentity()
        {
            return null;
        }

        protected void ValidateProperty(string propertyName, object value)
        {
            if (this.Container != null && this.Operations == EntityListOperations.None)
            {
                throw new InvalidOperationException(string.Format("{0} is read-only: its list allows no changes.", this.GetType().Name));
            }
            Validator.ValidateProperty(value, new ValidationContext(this) { MemberName = propertyName });
        }

        protected void RaiseDataMemberChanging(string propertyName)
        {
            this.PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        protected void RaiseDataMemberChanged(string propertyName)
        {
            this.RaisePropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class EntityKey
    {
        /// <summary>
        /// A composite identity: two keys built from equal parts are equal and hash alike.
        /// </summary>
        public static object Create<T1, T2>(T1 value1, T2 value2)
        {
            return Tuple.Create(value1, value2);
        }
    }
}
