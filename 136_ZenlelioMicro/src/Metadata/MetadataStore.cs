using System.Linq;
using System.Xml.Linq;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Base of the metadata classes. Each store keeps the XML elements it has no fields for in
    /// <see cref="Storage"/>, an element named after the last entry of <see cref="GetSchemaPath"/>.
    /// Loading hands each child element to <see cref="LoadSingleElement"/> and keeps the ones it does not
    /// consume; saving writes the kept elements back, then the derived classes write their fields.
    /// </summary>
    public abstract class MetadataStore : BindableObject, IXPersistable, IDeepCloneablePersistable
    {
        private IXStorage storage;

        /// <summary>The XML elements of this store that no field holds.</summary>
        public IXStorage Storage
        {
            get => this.storage ??= new XStorage(this.XmlElementName);
            protected set => this.storage = value;
        }

        /// <summary>The element name of this store: the last entry of the schema path.</summary>
        public string XmlElementName
        {
            get
            {
                var path = this.GetSchemaPath();
                return path == null || path.Length == 0 ? this.GetType().Name : path[path.Length - 1];
            }
        }

        /// <summary>True when neither the kept elements nor attributes hold anything.</summary>
        public virtual bool IsEmpty
        {
            get
            {
                var element = (XElement)this.Storage.StorageElement;
                return !element.HasElements && !element.HasAttributes && element.Value.Length == 0;
            }
        }

        /// <summary>Loads this store from the given element; the store is cleared first.</summary>
        public void LoadFromXml(IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException(nameof(st));
            }

            this.Clear();
            this.LoadFromXmlCore(st);
            this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>Saves this store into the given element.</summary>
        public void SaveToXml(IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException(nameof(st));
            }

            this.SaveToXmlCore(st);
        }

        /// <summary>Removes all values.</summary>
        public void Clear()
        {
            this.ClearCore();
        }

        /// <summary>Takes over the values the other store holds; values the other store lacks stay.</summary>
        public void Merge(MetadataStore other)
        {
            if (other == null || ReferenceEquals(other, this))
            {
                return;
            }

            this.MergeCore(other);
        }

        /// <summary>A deep copy of this store.</summary>
        public MetadataStore Clone()
        {
            return this.CloneCore();
        }

        /// <summary>A deep copy of this store: a new instance of the same type filled by <see cref="AddClonedItems"/>.</summary>
        public virtual MetadataStore CloneCore()
        {
            var clone = (MetadataStore)Activator.CreateInstance(this.GetType(), true);
            this.AddClonedItems(clone);
            return clone;
        }

        IDeepCloneable IDeepCloneable.DeepClone() => this.CloneCore();

        IDeepCloneablePersistable IDeepCloneablePersistable.DeepClone() => this.CloneCore();

        public override string ToString()
        {
            var st = new XStorage(this.XmlElementName);
            this.SaveToXml(st);
            return st.ToString();
        }

        /// <summary>The value stored under the key, or the default when there is none or it does not convert.</summary>
        protected T GetValue<T>(string key, T defaultValue)
        {
            return this.Storage.GetElementValue(key, defaultValue);
        }

        /// <summary>Stores the value under the key (null removes it) and raises the change of the property of that name.</summary>
        protected void SetValue(string key, object value)
        {
            if (value == null)
            {
                if (!this.Storage.HasElement(key))
                {
                    return;
                }

                this.Storage.RemoveElement(key);
            }
            else
            {
                this.Storage.SetElementValue(key, value);
            }

            this.OnPropertyChanged(key);
        }

        /// <summary>The kept child element of the given name, created when missing.</summary>
        protected IXStorage OpenChildElement(string name)
        {
            return this.Storage.OpenElement(name);
        }

        /// <summary>A new object loaded from the kept child element of the given name (an empty object when there is none).</summary>
        protected T GetObject<T>(string name) where T : IXPersistable, new()
        {
            var value = new T();
            var element = this.Storage.GetElement(name);
            if (element != null)
            {
                value.LoadFromXml(element);
            }

            return value;
        }

        /// <summary>Saves the object into the kept child element of the given name; null removes the element.</summary>
        protected void SetObject(string name, IXPersistable value)
        {
            this.Storage.SaveElementDataOrRemoveElement(name, value);
            this.OnPropertyChanged(name);
        }

        /// <summary>Saves the object into the kept child element of the given name, as <see cref="SetObject"/> does.</summary>
        protected void SaveObject(string name, IXPersistable value)
        {
            this.SetObject(name, value);
        }

        /// <summary>True when a value is stored under the key.</summary>
        public bool HasValue(string key)
        {
            return this.Storage.HasElement(key);
        }

        /// <summary>The kept child element stored under the key (an <see cref="IXStorage"/>), or null.</summary>
        public object GetData(string key)
        {
            return this.Storage.GetElement(key);
        }

        /// <summary>The element names from the root of the metadata down to this store; null where the store has no fixed place.</summary>
        protected virtual string[] GetSchemaPath()
        {
            return null;
        }

        /// <summary>Reads the attributes of the element and hands each child element to <see cref="LoadSingleElement"/>; the ones not consumed are kept in <see cref="Storage"/>.</summary>
        protected virtual void LoadFromXmlCore(IXStorage st)
        {
            var target = (XElement)this.Storage.StorageElement;
            var source = st.StorageElement as XElement;
            if (source == null)
            {
                return;
            }

            foreach (var attribute in source.Attributes())
            {
                target.SetAttributeValue(attribute.Name, attribute.Value);
            }

            if (!source.HasElements)
            {
                return;
            }

            foreach (var child in st.GetElements(null))
            {
                if (!this.LoadSingleElement(child))
                {
                    target.Add(new XElement((XElement)child.StorageElement));
                }
            }
        }

        /// <summary>Loads one child element into a field; returns false when the element is not one of this store's fields.</summary>
        protected virtual bool LoadSingleElement(IXStorage st1)
        {
            return false;
        }

        /// <summary>Writes the kept elements and attributes.</summary>
        protected virtual void SaveToXmlCore(IXStorage st)
        {
            st.MergeXmlContent(this.Storage);
        }

        /// <summary>Copies the values of this store into the given (new) store.</summary>
        protected virtual void AddClonedItems(MetadataStore store)
        {
            if (store == null)
            {
                throw new ArgumentNullException(nameof(store));
            }

            store.storage = new XStorage(new XElement((XElement)this.Storage.StorageElement));
        }

        /// <summary>Removes the kept elements and attributes.</summary>
        protected virtual void ClearCore()
        {
            var element = (XElement)this.Storage.StorageElement;
            element.RemoveAll();
        }

        /// <summary>Takes over the kept elements and attributes of the other store.</summary>
        protected virtual void MergeCore(MetadataStore other)
        {
            this.Storage.MergeXmlContent(other.Storage);
        }
    }
}
