/*
 * Keeps the selected row indexes in a sorted set, and each mutator returns whether the set
 * actually changed. The Changing and Changed events fire only when a caller invokes NotifyChanging
 * or NotifyChanged.
 */
using System;
using System.Collections.Generic;

namespace calnera.gridview
{
    public class GridViewRowSelection : IGridViewSelection
    {
        private SortedSet<int> m_rows = new SortedSet<int>();

        public event EventHandler Changed;
        public event EventHandler Changing;

        public bool IsEmpty => m_rows.Count == 0;

        public int Count => m_rows.Count;

        public bool Contains(int rowIndex)
        {
            return m_rows.Contains(rowIndex);
        }
        public bool Add(int row)
        {
            return m_rows.Add(row);
        }
        /// <summary>
        /// Inclusive range; returns true if any row was new: with {3}, AddRange(2, 4) gives {2, 3,
        /// 4} and true.
        /// </summary>
        public bool AddRange(int first, int last)
        {
            var ret = false;
            for (int i = first; i <= last; i++)
            {
                ret |= m_rows.Add(i);
            }
            return ret;
        }
        /// <summary>
        /// Returns false when the set is already empty.
        /// </summary>
        public bool Clear()
        {
            if (m_rows.Count > 0)
            {
                m_rows.Clear();
                return true;
            }
            return false;
        }
        public bool Remove(int rowIndex)
        {
            return m_rows.Remove(rowIndex);
        }
        public bool RemoveRange(int first, int last)
        {
            var ret = false;
            for (int i = first; i <= last; i++)
            {
                ret |= m_rows.Remove(i);
            }
            return ret;
        }
        public bool Set(int row)
        {
            // Returns false and leaves the set untouched when the row is already the sole
            // selection; otherwise replaces the whole selection with this row.
            if (m_rows.Count == 1 && m_rows.Contains(row))
            {
                return false;
            }
            m_rows.Clear();
            m_rows.Add(row);
            return true;
        }
        public bool SelectAll()
        {
            return true;
        }
        public void NotifyChanged()
        {
            this.Changed?.Invoke(this, EventArgs.Empty);
        }
        public void NotifyChanging()
        {
            this.Changing?.Invoke(this, EventArgs.Empty);
        }
    }
}
