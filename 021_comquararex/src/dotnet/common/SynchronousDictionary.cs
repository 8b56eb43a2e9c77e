using System.Collections.Generic;

namespace com.quararex.dotnet.common
{
    /// <summary>
    /// A Dictionary wrapper in which every access takes one lock. TValue is limited to classes so
    /// that a missing key can be reported as null instead of by throwing.
    /// </summary>
    public class SynchronousDictionary<TKey, TValue> where TValue : class
    {
        Dictionary<TKey, TValue> _dictionary;
        readonly object _lock = new object();

        public SynchronousDictionary()
        {
            _dictionary = new Dictionary<TKey, TValue>();
        }

        public SynchronousDictionary(int capacity)
        {
            _dictionary = new Dictionary<TKey, TValue>(capacity);
        }

        public SynchronousDictionary(IEqualityComparer<TKey> comparer)
        {
            _dictionary = new Dictionary<TKey, TValue>(comparer);
        }

        public SynchronousDictionary(Dictionary<TKey, TValue> dictionary)
        {
            // The entries are copied, so later changes to the caller's dictionary are not seen
            // here. Passing a null dictionary throws.
            _dictionary = new Dictionary<TKey, TValue>(dictionary);
        }

        public SynchronousDictionary(int capacity, IEqualityComparer<TKey> comparer)
        {
            _dictionary = new Dictionary<TKey, TValue>(capacity, comparer);
        }

        public SynchronousDictionary(Dictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer)
        {
            _dictionary = new Dictionary<TKey, TValue>(dictionary, comparer);
        }

        #region public mutators

        /// <summary>
        /// Adds or updates a value in the dictionary.
        /// </summary>
        /// <param name="key">Key to add or update.</param>
        /// <param name="value">Value to store in the dictionary.</param>
        /// <returns>The previous value or null if the key was added.</returns>
        public TValue Add(TKey key, TValue value)
        {
            // The check and the write share one lock, so two threads adding the same key cannot
            // both take the add path and collide in Dictionary.Add.
            TValue result = null;
            lock (_lock)
            {
                if (!_dictionary.ContainsKey(key))
                {
                    // The return value is null both for a new key and for a key whose old value
                    // was null.
                    _dictionary.Add(key, value);
                }
                else
                {
                    result = _dictionary[key];
                    _dictionary[key] = value;
                }
            }
            return result;
        }

        /// <summary>
        ///  Removes an item from the dictionary.
        /// </summary>
        /// <param name="key">Key for the item to remove.</param>
        /// <returns>The removed item or null if the key was not in the dictionary.</returns>
        public TValue Remove(TKey key)
        {
            TValue result = null;
            // A null key is skipped here because Dictionary.ContainsKey would throw on it. The
            // indexer, Add and ContainsKey have no such guard.
            if (key != null)
            {
                lock (_lock)
                {
                    if (_dictionary.ContainsKey(key))
                    {
                        result = _dictionary[key];
                        _dictionary.Remove(key);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Retrieves the value stored with a specified key.
        /// </summary>
        /// <param name="key">Key for the value.</param>
        /// <returns>The stored value or null if the key is not in the dictionary.</returns>
        public TValue this[TKey key]
        {
            // This is read-only and never throws for a missing key. Setting a value must go
            // through Add.
            get
            {
                lock (_lock)
                {
                    TValue result = null;
                    if (_dictionary.ContainsKey(key))
                    {
                        result = _dictionary[key];
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// An unordered collection of keys in the dictionary.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                // The keys are copied while holding the lock and returned outside it. Later
                // changes do not affect the list, and iterating it cannot throw for concurrent
                // modification.
                ICollection<TKey> collection = new List<TKey>();
                lock (_lock)
                {
                    foreach (TKey key in _dictionary.Keys)
                    {
                        collection.Add(key);
                    }
                }
                return collection;
            }
        }

        /// <summary>
        /// A collection of values stored in the dictionary.
        /// </summary>
        public ICollection<TValue> Values
        {
            get
            {
                // This is a snapshot of the values, taken the same way as Keys.
                ICollection<TValue> collection = new List<TValue>();
                lock (_lock)
                {
                    foreach (TValue key in _dictionary.Values)
                    {
                        collection.Add(key);
                    }
                }
                return collection;
            }
        }

        /// <summary>
        /// Copies the dictionary into a new IDictionary<TKey,TValue></TKey,TValue>
        /// </summary>
        /// <returns>New IDictionary<TKey,TValue></TKey,TValue> filled with the Entries from this synchronized
        /// dictionary.  The object returned would not be synchronized.</returns>
        public IDictionary<TKey, TValue> Map
        {
            get
            {
                IDictionary<TKey, TValue> dict = null;
                lock (_lock)
                {
                    // The copy holds the same value references, so the values themselves are still
                    // shared with this dictionary.
                    dict = new Dictionary<TKey, TValue>(_dictionary);
                }
                // A constructor never returns null, so this branch cannot run.
                if (dict == null)
                {
                    dict = new Dictionary<TKey, TValue>();
                }

                return dict;
            }
        }

        /// <summary>
        /// Removes all the entries from the dictionary.
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                _dictionary.Clear();
            }
        }
        #endregion

        #region public queries

        /// <summary>
        /// Checks for the existance of a key in the underlying dictionary.
        /// </summary>
        /// <param name="key">Key to search for.</param>
        /// <returns>True if the key exists.</returns>
        public bool ContainsKey(TKey key)
        {
            lock (_lock)
            {
                return _dictionary.ContainsKey(key);
            }
        }

        /// <summary>
        /// Checks for the existance of a value in the underlying dictionary.
        /// </summary>
        /// <param name="value">Value to search for.</param>
        /// <returns>True if the value exists.</returns>
        public bool ContainsValue(TValue value)
        {
            lock (_lock)
            {
                return _dictionary.ContainsValue(value);
            }
        }

        /// <summary>
        /// Number of entries in the synchronous dictionary.
        /// </summary>
        public int Count {
            get
            {
                lock (_lock)
                {
                    return _dictionary.Count;
                }
            }
        }

        /// <summary>
        /// Determine if the dictionary is read only.
        /// </summary>
        /// <returns>False</returns>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }

        }
        #endregion

    }
}
