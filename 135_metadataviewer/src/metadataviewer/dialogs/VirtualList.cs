/*
 * Read-only list that creates items through an IVirtualListSource on first access and caches each
 * one in an array sized from the source's Count at construction. Reads, search, copying and
 * enumeration all go through the indexer, so any walk over the list fills the cache for every
 * index it touches. Every mutating member, including the indexer setter, throws
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace metadataviewer.dialogs
{
    class VirtualList <T> : IList<T>
    {
        readonly IVirtualListSource<T> m_source;
        readonly T[] m_cachedItems;

        public VirtualList(IVirtualListSource<T> source)
        { 
            m_source = source;
            m_cachedItems = new T[source.Count];
        }

        public T this[int index]
        {
            get
            {
                // A null slot means the item has not been created yet, so CreateObject(index) runs
                // and its result is stored; a second read of the same index reuses it. If the
                // source returns null, it is asked again on every read.
                var value = m_cachedItems[index] ?? (m_cachedItems[index] = m_source.CreateObject(index));
                return value;
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        public int Count
        {
            get
            {
                return m_source.Count;
            }
        }
        public bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        public void Add(T item)
        {
            throw new NotSupportedException();
        }
        public void Clear()
        {
            throw new NotSupportedException();
        }
        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }
        public void CopyTo(T[] array, int arrayIndex)
        {
            // The target array needs room for Count items from arrayIndex onward; for example,
            // Count 3 at arrayIndex 2 writes slots 2, 3 and 4.
            for (int i = 0; i < Count; i++)
            {
                array[i + arrayIndex] = this[i];
            }
        }
        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; ++i)
            {
                yield return this[i];
            }
        }
        public int IndexOf(T item)
        {
            // A null item is reported as absent without scanning, so the search never forces items
            // to be created.
            if (item == null)
                return -1;

            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < Count; ++i)
            {
                if (comparer.Equals(item, this[i]))
                    return i;
            }
            return -1;
        }
        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }
        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }
        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
