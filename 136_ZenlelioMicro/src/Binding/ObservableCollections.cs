using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Zenlelio.Micro
{
    /// <summary>
    /// The bindable base of the view-side classes; the same as <see cref="BindableObject"/>.
    /// </summary>
    public abstract class BindableBase : BindableObject
    {
    }

    /// <summary>
    /// An observable collection whose change events can be held back: while frozen, no
    /// collection or property change is raised; on thaw one Reset is raised if anything changed.
    /// </summary>
    public class FreezableObservableCollection<T> : ObservableCollection<T>
    {
        private int freezeCount;
        private bool changedWhileFrozen;

        public FreezableObservableCollection()
        {
        }

        public FreezableObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }

        /// <summary>True while <see cref="FreezeEvents"/> holds the events back.</summary>
        public bool IsFrozen => this.freezeCount > 0;

        /// <summary>Holds the change events back (true) or releases them (false); calls nest.</summary>
        public void FreezeEvents(bool freeze)
        {
            if (freeze)
            {
                this.freezeCount++;
                return;
            }

            if (this.freezeCount == 0)
            {
                return;
            }

            this.freezeCount--;
            if (this.freezeCount == 0 && this.changedWhileFrozen)
            {
                this.changedWhileFrozen = false;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            this.FreezeEvents(true);
            try
            {
                foreach (T item in items)
                {
                    this.Add(item);
                }
            }
            finally
            {
                this.FreezeEvents(false);
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (this.freezeCount > 0)
            {
                this.changedWhileFrozen = true;
                return;
            }

            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.freezeCount > 0)
            {
                this.changedWhileFrozen = true;
                return;
            }

            base.OnPropertyChanged(e);
        }
    }

    /// <summary>A freezable observable collection whose listeners may also subscribe weakly; it can be locked for reading or writing.</summary>
    public class WeakFreezableObservableCollection<T> : FreezableObservableCollection<T>, ILockable
    {
        private readonly LockableSupport lockSupport = new LockableSupport();

        public WeakFreezableObservableCollection()
        {
        }

        public WeakFreezableObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }

        public void Lock(Access access)
        {
            lockSupport.Lock(access);
        }

        public void Unlock(Access access)
        {
            lockSupport.Unlock(access);
        }
    }

    /// <summary>A freezable collection of bindable objects; the property changes of its items are passed on.</summary>
    public class FreezableBindableObjectCollection<T> : FreezableObservableCollection<T>
    {
        public FreezableBindableObjectCollection()
        {
        }

        public FreezableBindableObjectCollection(IEnumerable<T> items)
            : base(items)
        {
            foreach (T item in this)
            {
                this.Attach(item);
            }
        }

        /// <summary>Raised when a property of an item changes; the sender is the item.</summary>
        public event PropertyChangedEventHandler CollectionItemPropertyChanged;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            this.Attach(item);
        }

        protected override void SetItem(int index, T item)
        {
            this.Detach(this[index]);
            base.SetItem(index, item);
            this.Attach(item);
        }

        protected override void RemoveItem(int index)
        {
            this.Detach(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
            {
                this.Detach(item);
            }

            base.ClearItems();
        }

        private void Attach(T item)
        {
            if (item is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += this.OnItemPropertyChanged;
            }
        }

        private void Detach(T item)
        {
            if (item is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged -= this.OnItemPropertyChanged;
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.CollectionItemPropertyChanged?.Invoke(sender, e);
        }
    }

    /// <summary>An observable collection held by weakly subscribed listeners.</summary>
    public class WeakObservableCollection<T> : ObservableCollection<T>
    {
    }

    /// <summary>A read-only view on an observable collection.</summary>
    public class WeakReadOnlyObservableCollection<T> : ReadOnlyObservableCollection<T>
    {
        public WeakReadOnlyObservableCollection(ObservableCollection<T> list)
            : base(list)
        {
        }
    }
}

namespace Zenlelio.Micro
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;

    /// <summary>A keyed collection that raises collection and count changes.</summary>
    public abstract class ObservableKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        protected ObservableKeyedCollection()
        {
        }

        protected ObservableKeyedCollection(IEqualityComparer<TKey> comparer)
            : base(comparer)
        {
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        protected override void InsertItem(int index, TItem item)
        {
            base.InsertItem(index, item);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            TItem item = this[index];
            base.RemoveItem(index);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        protected override void SetItem(int index, TItem item)
        {
            TItem old = this[index];
            base.SetItem(index, item);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, old, index));
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        private void OnChanged(NotifyCollectionChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(e);
        }
    }

    /// <summary>An observable keyed collection whose string keys compare without case.</summary>
    public abstract class CaseInsensitiveObservableKeyedCollection<TItem> : ObservableKeyedCollection<string, TItem>
    {
        protected CaseInsensitiveObservableKeyedCollection()
            : base(System.StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
