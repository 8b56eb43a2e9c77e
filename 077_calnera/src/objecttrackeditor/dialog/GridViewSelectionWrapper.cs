/*
 * Exposes an ObjectTrackEditorModel as a grid view selection, turning row indexes into spot ids.
 * Rows resolve through m_model.Items to FreeSpotGridViewData, and the selection itself is held as
 * spot ids in m_model.Selection. Rows whose item is not FreeSpotGridViewData are ignored
 * everywhere. Add, Remove, their range forms, Clear and Set return true only when the selected ids
 * actually change. None of the mutators raise Changing or Changed; callers raise them through
 * NotifyChanging and NotifyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.gridview;
using calnera.objecttrackeditor.trackeditormodel;

namespace calnera.objecttrackeditor.dialog
{
    internal class GridViewSelectionWrapper : IGridViewSelection
    {
        /// <summary>
        /// Items supplies row access to the grid's data and Selection holds the selected spot ids.
        /// </summary>
        private ObjectTrackEditorModel m_model;

        public event EventHandler Changed;
        public event EventHandler Changing;

        public void NotifyChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void NotifyChanging()
        {
            Changing?.Invoke(this, EventArgs.Empty);
        }

        public GridViewSelectionWrapper(ObjectTrackEditorModel model)
        {
            m_model = model;
        }

        #region IGridViewSelection Members

        public bool IsEmpty
        {
            get { return m_model.Selection.Count == 0; }
        }

        public int Count
        {
            get
            {
                return m_model.Selection.Count;
            }
        }

        /// <summary>
        /// Returns false for a row without spot data and for a spot that is already selected.
        /// </summary>
        public bool Add(int row)
        {
            var spot = GetItem(row);
            if (spot is null || m_model.Selection.Contains(spot.Spot.Id))
                return false;

            m_model.Selection.Add(spot.Spot.Id);
            return true;
        }

        /// <summary>
        /// Both ends are inclusive, so rows 3 to 5 cover three items; true if at least one of them
        /// was newly selected.
        /// </summary>
        public bool AddRange(int first, int last)
        {
            bool changed = false;
            var items = GetItemRange(first, last);
            foreach (var item in items)
            {
                if (!m_model.Selection.Contains(item.Spot.Id))
                {
                    m_model.Selection.Add(item.Spot.Id);
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Returns false on an already empty selection so callers can skip notifying.
        /// </summary>
        public bool Clear()
        {
            if (Count > 0)
            {
                m_model.Selection.Clear();
                return true;
            }

            return false;
        }

        /// <summary>
        /// A row without spot data counts as not selected.
        /// </summary>
        public bool Contains(int rowIndex)
        {
            var spot = GetItem(rowIndex);
            return (spot != null ? m_model.Selection.Contains(spot.Spot.Id) : false);
        }

        public bool Remove(int row)
        {
            ObjectTrackEditorModel.FreeSpotGridViewData spot = GetItem(row);
            if (spot is null || !m_model.Selection.Contains(spot.Spot.Id))
                return false;

            m_model.Selection.Remove(spot.Spot.Id);
            return true;
        }

        /// <summary>
        /// Same inclusive range as AddRange; true if any spot in the range was deselected.
        /// </summary>
        public bool RemoveRange(int first, int last)
        {
            bool changed = false;
            var items = GetItemRange(first, last);
            foreach (var item in items)
            {
                if (m_model.Selection.Contains(item.Spot.Id))
                {
                    m_model.Selection.Remove(item.Spot.Id);
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Replaces the selection with every spot id in Items and returns true even when nothing
        /// changed.
        /// </summary>
        public bool SelectAll()
        {
            // write to array first to safely read items from the sequence
            int count = m_model.Items.Count;
            object[] items = new object[count];
            m_model.Items.CopyItems(0, items, 0, count);

            m_model.Selection.SetRange(items.OfType<ObjectTrackEditorModel.FreeSpotGridViewData>().Select(x => x.Spot.Id));

            return true;
        }

        public bool Set(int row)
        {
            var spot = GetItem(row);
            if (spot is null)
                return false;

            // Set leaves this spot as the only one selected, so when it already is, nothing
            // changes; with two selected including this one, Set drops the other and returns true.
            if (Count == 1 && m_model.Selection.Contains(spot.Spot.Id))
                return false;

            m_model.Selection.Set(spot.Spot.Id);
            return true;
        }

        public long[] GetObjectIds()
        {
            return m_model.Selection.ToArray();
        }

        /// <summary>
        /// Adds only ids that are both selected and present in Items; result is not cleared, so its
        /// earlier entries remain.
        /// </summary>
        public void GetObjectIdsInView(ISet<long> result)
        {
            // write to array first to safely read items from the sequence
            int count = m_model.Items.Count;
            object[] items = new object[count];
            m_model.Items.CopyItems(0, items, 0, count);

            foreach (var spot in items.OfType<ObjectTrackEditorModel.FreeSpotGridViewData>())
            {
                if (m_model.Selection.Contains(spot.Spot.Id))
                    result.Add(spot.Spot.Id);
            }
        }

        /// <summary>
        /// Drops selected ids whose spots are no longer in Items and reports whether any were
        /// removed.
        /// </summary>
        public bool LimitSelectionToView()
        {
            if (Count == 0)
                return false;

            // write to array first to safely read items from the sequence
            int count = m_model.Items.Count;
            object[] items = new object[count];
            m_model.Items.CopyItems(0, items, 0, count);

            int origCount = Count;

            var ids = items.OfType<ObjectTrackEditorModel.FreeSpotGridViewData>().Select(spot => spot.Spot.Id);
            // Example: selection {1, 2, 7} with spots 1, 2, 3 in Items becomes {1, 2}, Count drops
            // from 3 to 2, and the method returns true.
            m_model.Selection.SetRange(m_model.Selection.Intersect(ids));

            return origCount != Count;
        }

        public void SetObjectIds(long[] ids)
        {
            // Replaces the selection wholesale without comparing the ids to Items.
            m_model.Selection.SetRange(ids);
        }

        #endregion

        private ObjectTrackEditorModel.FreeSpotGridViewData GetItem(int row)
        {
            // The as-cast yields null for items of other types, which callers treat as a row with
            // no spot.
            return m_model.Items.GetItemAt(row) as ObjectTrackEditorModel.FreeSpotGridViewData;
        }

        private IEnumerable<ObjectTrackEditorModel.FreeSpotGridViewData> GetItemRange(int first, int last)
        {
            // count is last - first + 1, so first == last copies exactly one row.
            int count = last - first + 1;
            object[] items = new object[count];
            m_model.Items.CopyItems(first, items, 0, count);

            return items.OfType<ObjectTrackEditorModel.FreeSpotGridViewData>();
        }
    }
}
