using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro
{
    /// <summary>
    /// A name and its text value.
    /// </summary>
    public sealed class CustomAttributeElement
    {
        public CustomAttributeElement(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; set; }
    }

    /// <summary>
    /// Named text values (tags) in the order they were added. In XML each value is a child
    /// element named after it.
    /// </summary>
    public class CustomAttributeElementCollection : IEnumerable<CustomAttributeElement>, IXPersistable
    {
        private readonly List<CustomAttributeElement> items = new List<CustomAttributeElement>();

        public int Count => items.Count;

        /// <summary>The value of the name, or null; setting adds the name or replaces its value.</summary>
        public string this[string name]
        {
            get => Find(name)?.Value;
            set
            {
                CustomAttributeElement item = Find(name);
                if (item == null)
                {
                    items.Add(new CustomAttributeElement(name, value));
                }
                else
                {
                    item.Value = value;
                }
            }
        }

        public bool Contains(string name) => Find(name) != null;

        public bool Remove(string name)
        {
            CustomAttributeElement item = Find(name);
            return item != null && items.Remove(item);
        }

        /// <summary>Takes the values of the other collection, replacing those of the same name.</summary>
        public void Merge(CustomAttributeElementCollection other)
        {
            foreach (CustomAttributeElement item in other)
            {
                this[item.Name] = item.Value;
            }
        }

        public CustomAttributeElementCollection Clone()
        {
            var clone = new CustomAttributeElementCollection();
            clone.items.AddRange(items.Select(i => new CustomAttributeElement(i.Name, i.Value)));
            return clone;
        }

        public void LoadFromXml(IXStorage st)
        {
            items.Clear();
            foreach (IXStorage element in st.GetElements(null))
            {
                this[element.Name] = element.Value;
            }
        }

        public void SaveToXml(IXStorage st)
        {
            foreach (CustomAttributeElement item in items)
            {
                st.AddElementValue(item.Name, item.Value);
            }
        }

        public IEnumerator<CustomAttributeElement> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private CustomAttributeElement Find(string name) => items.FirstOrDefault(i => i.Name == name);
    }
}
