/*
 * A list guarded by one lock and used as a last-in-first-out stack of pages shared between the
 * calling thread and the loader's worker thread. Push adds at the end, TryPop removes from the
 * end, and MoveToTop moves a waiting page to the end. Clear empties the list and flags every
 * removed page as canceled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.gridview.cache
{
    internal class SynchronizedPageStack
    {
        private List<GridViewPage> m_list = new List<GridViewPage>();
        private object m_syncRoot = new Object();

        public void Push(GridViewPage page)
        {
            if (page == null)
            {
                // Nulls are rejected so that a null from TryPop can only mean the stack is empty.
                throw new ArgumentNullException("page");
            }

            lock (m_syncRoot)
            {
                m_list.Add(page);
            }
        }

        public GridViewPage TryPop()
        {
            GridViewPage result;
            lock (m_syncRoot)
            {
                // This is the index of the last element. It is -1 when the list is empty, which
                // returns null.
                int count = m_list.Count - 1;
                if (count < 0)
                {
                    return null;
                }
                result = m_list[count];
                m_list.RemoveAt(count);
            }
            return result;
        }

        /// <summary>
        /// Moves the page to the top when it is in the list below the top; a page already on
        /// top is left where it is.
        /// </summary>
        public void MoveToTop(GridViewPage page)
        {
            lock (m_syncRoot)
            {
                int index = m_list.IndexOf(page);
                if ((index >= 0) &&
                    (index < m_list.Count-1))
                {
                    m_list.RemoveAt(index);
                    m_list.Add(page);
                }
            }
        }

        public void Clear()
        {
            GridViewPage[] pages;
            lock (m_syncRoot)
            {
                pages = m_list.ToArray();
                m_list.Clear();
            }
            // Cancellation runs on a snapshot taken under the lock, after the list is already
            // empty, so the lock is not held while pages are flagged.
            foreach (GridViewPage page in pages)
            {
                page.RequestCancelation();
            }
        }

        /// <summary>
        /// Code that locks on this object runs exclusively with every method of this class.
        /// </summary>
        public Object SyncRoot
        {
            get { return m_syncRoot; }
        }
    }
}
