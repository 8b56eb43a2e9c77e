using System;
using System.Collections;
using System.Collections.Generic;

namespace ElnoNo.Client
{
    /// <summary>
    /// A dictionary in which one key has many associated values.
    /// </summary>
    /// <typeparam name="TKey">The type of the key</typeparam>
    /// <typeparam name="TValue">The type of the value associated with the key.</typeparam>
    public class Multimap<TKey, TValue> : IEnumerable<KeyValuePair<TKey, IList<TValue>>>
    {
        private readonly Dictionary<TKey, IList<TValue>> _dictionary;

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public Multimap()
        {
            _dictionary = new Dictionary<TKey, IList<TValue>>();
        }

        /// <summary>
        /// Constructor with comparer.
        /// </summary>
        public Multimap(IEqualityComparer<TKey> comparer)
        {
            _dictionary = new Dictionary<TKey, IList<TValue>>(comparer);
        }

        /// <summary>
        /// Add values to the Multimap, one key at a time.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            if (!_dictionary.TryGetValue(key, out var list))
            {
                list = new List<TValue>();
                _dictionary.Add(key, list);
            }
            list.Add(value);
        }

        /// <summary>
        /// Add all values of another Multimap.
        /// </summary>
        public void Add(Multimap<TKey, TValue> add)
        {
            foreach (var item in add)
                foreach (var value in item.Value)
                    Add(item.Key, value);
        }

        /// <summary>
        /// Gets the values of a key.
        /// </summary>
        public IList<TValue> this[TKey key]
        {
            get { return _dictionary[key]; }
        }

        /// <summary>
        /// Tells whether the key is present.
        /// </summary>
        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Number of keys.
        /// </summary>
        public int Count
        {
            get { return _dictionary.Count; }
        }

        /// <inheritdoc />
        public IEnumerator<KeyValuePair<TKey, IList<TValue>>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }
    }
}
