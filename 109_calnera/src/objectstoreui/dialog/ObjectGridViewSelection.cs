using calnera.browser;
using calnera.gridview;
using calnera.objectstoreui.data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstoreui.dialog
{
    /// <summary>
    /// Gridview selection that is tied to the <see cref="ObjectGridViewModel"/>.
    /// </summary>
    internal class ObjectGridViewSelection : IGridViewSelection, IViewerSelectionAdapter
    {
        private ObjectGridViewModel m_viewModel;
        /// <summary>
        /// The selection is kept as object ids rather than row indexes, so it survives re-sorting,
        /// reloading and expanding groups.
        /// </summary>
        private HashSet<long> m_objectIds;

        /// <inheritdoc />
        public event EventHandler Changed;

        /// <inheritdoc />
        public event EventHandler Changing;

        /// <summary>
        /// Constructs an instance of <see cref="ObjectGridViewSelection"/>.
        /// </summary>
        /// <param name="viewModel">The parent view model.</param>
        public ObjectGridViewSelection(ObjectGridViewModel viewModel)
        {
            m_objectIds = new HashSet<long>();
            m_viewModel = viewModel;
        }

        #region IGridViewSelection

        /// <inheritdoc />
        public bool IsEmpty => m_objectIds.Count == 0;

        /// <inheritdoc />
        public int Count => m_objectIds.Count;

        /// <inheritdoc />
        public bool Add(int row)
        {
            var item = GetItem(row);
            // Rows that hold no ObjectReference cannot be selected; returns true only when the id
            // was not already there.
            return item == null ? false : m_objectIds.Add(item.Id);
        }

        /// <inheritdoc />
        public bool AddRange(int first, int last)
        {
            bool result = false;
            foreach (var item in GetItemRange(first, last))
            {
                // Add runs before the OR so every id in the range is added, not just up to the
                // first change.
                result = m_objectIds.Add(item.Id) || result;
            }
            return result;
        }

        /// <inheritdoc />
        public bool Clear()
        {
            if (m_objectIds.Count > 0)
            {
                m_objectIds.Clear();
                return true;
            }
            return false;
        }

        /// <inheritdoc />
        public bool Contains(int rowIndex)
        {
            var item = GetItem(rowIndex);
            return (item != null) && m_objectIds.Contains(item.Id);
        }

        /// <inheritdoc />
        public bool Remove(int rowIndex)
        {
            var item = GetItem(rowIndex);
            return (item != null) && m_objectIds.Remove(item.Id);
        }

        /// <inheritdoc />
        public bool RemoveRange(int first, int last)
        {
            bool result = false;
            foreach (var item in GetItemRange(first, last))
            {
                result = m_objectIds.Remove(item.Id) || result;
            }
            return result;
        }

        /// <inheritdoc />
        public bool SelectAll()
        {
            var count = m_viewModel.Items.Count;
            var rows = new object[count];
            m_viewModel.Items.CopyItems(0, rows, 0, count);
            // Replaces the set rather than clearing it and always reports a change, even when the
            // view is empty.
            m_objectIds = new HashSet<long>(rows.OfType<ObjectReference>().Select(x => x.Id));
            return true;
        }

        /// <inheritdoc />
        public bool Set(int row)
        {
            var item = GetItem(row);
            if (item == null)
            {
                return false;
            }
            // A row that is already the sole selection reports no change, so no redundant
            // notification follows.
            if (m_objectIds.Count == 1 && m_objectIds.Contains(item.Id))
            {
                return false;
            }
            m_objectIds.Clear();
            m_objectIds.Add(item.Id);
            return true;
        }

        #endregion IGridViewSelection

        /// <summary>
        /// Gets selected object ids
        /// </summary>
        public long[] GetObjectIds()
        {
            return m_objectIds.ToArray();
        }

        /// <summary>
        /// Gets currently selected object ids which are contained in the view.
        /// </summary>
        /// <param name="result">The set receiving the object ids.</param>
        public void GetObjectIdsInView(ISet<long> result)
        {
            var rowCount = m_viewModel.Items.Count;
            var rows = new object[rowCount];
            m_viewModel.Items.CopyItems(0, rows, 0, rowCount);
            foreach (var item in rows.OfType<ObjectReference>())
            {
                 // Adds only ids present both in the selection and among the current rows; the
                 // caller's set may already hold ids and is merged into.
                 if (m_objectIds.Contains(item.Id))
                {
                    result.Add(item.Id);
                }
            }
        }

        /// <summary>
        /// Checks whether all selected objects are part of the loaded (and therefore visible) items.
        /// When returning <see langword="true"/> then update dependent controls.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> when some objects have been omitted.
        /// </returns>
        public bool LimitSelectionToView()
        {
            if (m_objectIds.Count == 0)
            {
                return false;
            }
            var viewRowCount = m_viewModel.Items.Count;
            var rows = new object[viewRowCount];
            m_viewModel.Items.CopyItems(0, rows, 0, viewRowCount);
            // The count before intersecting shows whether any id was dropped.
            int init = m_objectIds.Count;
            var ids = rows.OfType<ObjectReference>().Select(objRef => objRef.Id);
            m_objectIds.IntersectWith(ids);
            return init != m_objectIds.Count;
        }

        /// <summary>
        /// Replaces the existing selection with the provided objects.
        /// </summary>
        /// <param name="ids">The new selection.</param>
        public void SetObjectIds(long[] ids)
        {
            // A copy of the array is taken, so later changes to the array do not reach the
            // selection.
            m_objectIds = new HashSet<long>(ids);
        }

        private ObjectReference GetItem(int row)
        {
            return m_viewModel.Items.GetItemAt(row) as ObjectReference;
        }

        private IEnumerable<ObjectReference> GetItemRange(int first, int last)
        {
            // first and last are both inclusive; for example 3 to 7 copies 5 rows.
            int count = last - first + 1;
            var rows = new object[count];
            m_viewModel.Items.CopyItems(first, rows, 0, count);
            return rows.OfType<ObjectReference>();
        }

        /// <inheritdoc/>
        public void NotifyChanged()
        {
            if (Changed != null)
            {
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <inheritdoc/>
        public void NotifyChanging()
        {
            Changing?.Invoke(this, EventArgs.Empty);
        }

        #region IViewerSelectionAdapter Members

        /// <summary>
        /// Gets an array of object ids currently contained in selection and in the view.
        /// </summary>
        long[] IViewerSelectionAdapter.GetSelection()
        {
            // A sorted set gives the viewer the ids in ascending order without duplicates.
            var ids = new SortedSet<long>();
            GetObjectIdsInView(ids);
            return ids.ToArray();
        }

        #endregion
    }
}
