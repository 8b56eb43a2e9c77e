using System.Collections.Generic;
using System.Linq;

namespace calnera.browser.util
{
    /// <summary>
    /// Elements registered under a key, in the order of registration; a key registered again
    /// keeps its first element. Unknown keys give the element type's default.
    /// </summary>
    public class RefRegistry<TKey, TElement>
    {
        private readonly object m_sync = new object();
        private readonly Dictionary<TKey, TElement> m_elements = new Dictionary<TKey, TElement>();
        private readonly List<TKey> m_order = new List<TKey>();

        /// <summary>Returns false when the key is taken.</summary>
        public bool registerElement(TKey key, TElement element)
        {
            lock (m_sync)
            {
                if (m_elements.ContainsKey(key))
                {
                    return false;
                }
                m_elements.Add(key, element);
                m_order.Add(key);
                return true;
            }
        }

        public bool unregisterElement(TKey key)
        {
            lock (m_sync)
            {
                m_order.Remove(key);
                return m_elements.Remove(key);
            }
        }

        public TElement getElement(TKey key)
        {
            lock (m_sync)
            {
                return m_elements.TryGetValue(key, out TElement element) ? element : default;
            }
        }

        public ICollection<TElement> getAllElements()
        {
            lock (m_sync)
            {
                return m_order.Select(k => m_elements[k]).ToList();
            }
        }

        public void clear()
        {
            lock (m_sync)
            {
                m_elements.Clear();
                m_order.Clear();
            }
        }
    }

    /// <summary>
    /// A RefRegistry whose elements also belong to a category.
    /// </summary>
    public class RefCategoryRegistry<TCategory, TKey, TElement> : RefRegistry<TKey, TElement>
    {
        private readonly object m_sync = new object();
        private readonly Dictionary<TKey, TCategory> m_categories = new Dictionary<TKey, TCategory>();

        public bool registerElement(TCategory category, TKey key, TElement element)
        {
            lock (m_sync)
            {
                if (!registerElement(key, element))
                {
                    return false;
                }
                m_categories[key] = category;
                return true;
            }
        }

        public new bool unregisterElement(TKey key)
        {
            lock (m_sync)
            {
                m_categories.Remove(key);
                return base.unregisterElement(key);
            }
        }

        public new void clear()
        {
            lock (m_sync)
            {
                m_categories.Clear();
                base.clear();
            }
        }

        /// <summary>Each category that has elements, once.</summary>
        public ICollection<TCategory> getAllCategories()
        {
            lock (m_sync)
            {
                return m_categories.Values.Distinct().ToList();
            }
        }

        public ICollection<TElement> getAllElements(TCategory category)
        {
            lock (m_sync)
            {
                var comparer = EqualityComparer<TCategory>.Default;
                return m_categories.Where(c => comparer.Equals(c.Value, category)).Select(c => getElement(c.Key)).ToList();
            }
        }
    }
}
