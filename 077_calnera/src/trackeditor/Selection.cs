/*
 * Holds an ordered list of selected ids and calls the parent model's RaiseSelectionChanged after
 * every change. Collection<long> routes Add, Insert, Remove, Clear and the indexer setter through
 * the overridden hooks, and each hook raises the notification once. AddRange, Set and SetRange
 * edit the inner list directly, so a batch raises only one notification. The Spot and Track
 * overloads forward the object's Id: a null argument is ignored by Add, returns false from
 * Contains and Remove, and clears the selection in Set. Duplicate ids are not filtered out, and
 * ToSet collapses them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace calnera.trackeditor
{
    public class Selection : Collection<long>, ITrackEditSelection
    {
        private TrackEditorModel m_parent = null;

        internal Selection(TrackEditorModel parent)
        {
            this.m_parent = parent;
        }

        /// <summary>
        /// The parameterless Collection&lt;long&gt; base wraps a List&lt;long&gt;, so Items can be
        /// cast to reach List.AddRange. The base hooks are skipped, which means the notification
        /// below is raised once for the whole range.
        /// </summary>
        public void AddRange(IEnumerable<long> collection)
        {
            (Items as List<long>).AddRange(collection);
            m_parent.RaiseSelectionChanged();
        }

        /// <summary>
        /// Replaces the selection with a single id. Clear and Add are called on Items, not on this
        /// collection, so only the one notification at the end is raised.
        /// </summary>
        public void Set(long value)
        {
            var items = Items;
            items.Clear();
            items.Add(value);
            m_parent.RaiseSelectionChanged();
        }

        public void SetRange(IEnumerable<long> collection)
        {
            var items = (Items as List<long>);
            items.Clear();
            items.AddRange(collection);
            m_parent.RaiseSelectionChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            m_parent.RaiseSelectionChanged();
        }

        protected override void InsertItem(int index, long item)
        {
            base.InsertItem(index, item);
            m_parent.RaiseSelectionChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            m_parent.RaiseSelectionChanged();
        }

        protected override void SetItem(int index, long item)
        {
            base.SetItem(index, item);
            m_parent.RaiseSelectionChanged();
        }

        public void Add(Spot spot)
        {
            if (spot == null)
                return;
            Add(spot.Id);
        }

        public bool Contains(Spot spot)
        {
            if (spot == null)
                return false;
            return Contains(spot.Id);
        }

        public bool Remove(Spot spot)
        {
            if (spot == null)
                return false;
            return Remove(spot.Id);            
        }

        /// <summary>
        /// A null spot empties the selection rather than leaving it unchanged. Clear goes through
        /// ClearItems, so the notification is still raised.
        /// </summary>
        public void Set(Spot spot)
        {
            if (spot == null)
            {
                Clear();
                return;
            }
            Set(spot.Id);
        }


        public void Add(Track track)
        {
            if (track == null)
                return;
            Add(track.Id);
        }

        public bool Remove(Track track)
        {
            if (track == null)
                return false;
            return Remove(track.Id);
        }

        public void Set(Track track)
        {
            if (track == null)
            {
                Clear();
                return;
            }
            Set(track.Id);
        }

        public long[] ToArray()
        {
            var result = new long[Count];
            CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// A new set is built on each call. Repeated ids become a single entry.
        /// </summary>
        public ISet<long> ToSet()
        {
            return new HashSet<long>(this);
        }
    }
}
