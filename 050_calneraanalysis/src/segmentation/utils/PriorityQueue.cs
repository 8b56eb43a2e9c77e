/*
 * Keeps items sorted by a double value and pops the one with the highest value. The list stays in
 * ascending order because Push finds the insertion point with a binary search. Pop takes the last
 * entry, so it costs O(1), while Push costs O(n) because of the list insert.
 */
using System;
using System.Collections.Generic;

namespace calnera.analysis.segmentation.utils
{
    /// <summary>
    /// A tuple of two keys and the priority value, with named accessors over Item1 to Item3.
    /// </summary>
    public class QueueTuple<Key1, Key2> : Tuple<Key1, Key2, double>
    {
        public QueueTuple(Key1 item1, Key2 item2, double item3) : base(item1, item2, item3) { }
        public Key1 PrimaryKey { get { return Item1; } }
        public Key2 SecondaryKey { get { return Item2; } }
        public double Value { get { return Item3; } }
    }

    public class PriorityQueue<Key1, Key2>
    {
        private List<QueueTuple<Key1, Key2>> m_queue;

        public PriorityQueue()
        {
            this.m_queue = new List<QueueTuple<Key1, Key2>>();
        }

        /// <summary>
        /// The binary search keeps the list ascending; pushing 4 into [1,3,5] tests 3, then 5, and
        /// inserts at index 2. With an equal value it inserts at the matching position it finds, so
        /// the order among equal values is not fixed.
        /// </summary>
        public void Push(Key1 key1, Key2 key2, double value)
        {
            var low = 0;
            var high = this.m_queue.Count - 1;
            while (low <= high)
            {
                var mid = (low + high) / 2;
                var midV = this.m_queue[mid].Value;
                if (value > midV)
                    low = mid + 1;
                else if (value < midV)
                    high = mid - 1;
                else
                {
                    low = mid;
                    break;
                }
            }
            this.m_queue.Insert(low, new QueueTuple<Key1, Key2>(key1, key2, value));
        }

        public QueueTuple<Key1, Key2> Pop()
        {
            // The last entry holds the highest value; on an empty queue the list indexer throws,
            // so check IsEmpty first.
            var index = this.m_queue.Count - 1;
            var tuple = this.m_queue[index];
            this.m_queue.RemoveAt(index);
            return tuple;
        }

        public bool IsEmpty { get { return this.m_queue == null || this.m_queue.Count == 0; } }
    }
}
