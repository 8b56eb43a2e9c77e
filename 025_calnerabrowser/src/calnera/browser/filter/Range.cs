using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace calnera.browser.filter
{
    /// <summary>
    /// An ordered set of indices (planes, frames or channels) a filter or transformation works
    /// on; from/to ranges hold every index in between.
    /// </summary>
    public partial class Range : IEnumerable<int>
    {
        private readonly List<int> m_indices = new List<int>();

        public Range()
        {
        }

        /// <summary>The indices from <paramref name="first"/> to <paramref name="last"/>, both included.</summary>
        public Range(int first, int last)
        {
            for (int i = first; i <= last; i++)
                m_indices.Add(i);
        }

        public Range(IEnumerable<int> indices)
        {
            m_indices.AddRange(indices);
        }

        public int Count => m_indices.Count;

        public int First => m_indices[0];

        public int Last => m_indices[m_indices.Count - 1];

        public int this[int index] => m_indices[index];

        public void Add(int index)
        {
            m_indices.Add(index);
        }

        public int[] ToArray()
        {
            return m_indices.ToArray();
        }

        public bool Contains(int index)
        {
            return m_indices.Contains(index);
        }

        public IEnumerator<int> GetEnumerator()
        {
            return m_indices.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return string.Join(",", m_indices.Select(i => i.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
