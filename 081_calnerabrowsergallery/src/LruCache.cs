using System.Collections.Generic;

namespace calnera.browser.gallery
{
    // Contains all operations that are relevant
    // for some form of LRU caching.
	internal class LruCache
	{
		private LinkedList<CacheItem> m_data;

		/// <summary>
		/// Maps each value to its list node for constant-time removal. Both collections change
		/// together.
		/// </summary>
		private Dictionary<CacheItem, LinkedListNode<CacheItem>> m_index;

		public LruCache()
		{
			m_data = new LinkedList<CacheItem>();
			m_index = new Dictionary<CacheItem, LinkedListNode<CacheItem>>();
		}

		public void Add(CacheItem value)
		{
			// The tail is the most recently used end.
			m_index[value] = m_data.AddLast(value);
		}

		public void Touch(CacheItem value)
		{
			// Moves the value to the tail; an unknown value is simply added.
			Remove(value);
			Add(value);
		}

		public CacheItem RemoveFirst()
		{
			// Evicts the least recently used value. The queue must not be empty, since First is
			// then null.
			CacheItem value = m_data.First.Value;
			m_index.Remove(value);
			m_data.RemoveFirst();
			return value;
		}

		public void Remove(CacheItem value)
		{
			LinkedListNode<CacheItem> node = null;
			if (m_index.TryGetValue(value, out node))
			{
				m_data.Remove(node);
				m_index.Remove(value);
			}
		}

		public int Count
		{
			get
			{
				return m_data.Count;
			}
		}

		public void Clear()
		{
			m_data.Clear();
			m_index.Clear();
		}

		public CacheItem First
		{
			get
			{
				// The queue must not be empty here either.
				return m_data.First.Value;
			}
		}
	}
}
