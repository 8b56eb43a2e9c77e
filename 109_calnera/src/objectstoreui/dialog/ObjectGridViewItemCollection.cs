/*
 * Flattens a list of entries into one row index space for the grid: each entry takes its own row
 * plus, when expanded, one row per item of its child collection. Rebuild assigns every entry its
 * start and last index in order and totals the count. Because SetStartIndex reads IsExpanded at
 * that moment, Rebuild has to run again after expansion changes. Lookups binary-search entries by
 * index range and pass child rows to the nested collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using calnera.gridview.data;
using calnera.objectstoreui.data;

namespace calnera.objectstoreui.dialog
{
    class ObjectGridViewItemCollection : IGridViewItemCollection
    {
        private Entry[] m_entries;
        private int m_fullCount;

        public ObjectGridViewItemCollection(IEnumerable<Entry> entries)
        {
            m_entries = entries.ToArray();
            Rebuild();
        }

        public IExpandableItem[] GetGroups()
        {
            return m_entries.Where(entry => entry.Expandable != null).Select(entry => entry.Expandable).ToArray();
        }

        public int Count
        {
            get
            {
                return m_fullCount;
            }
        }

        public object GetItemAt(int index)
        {
            // An index before the first entry, or an empty entry list, gives -1 and therefore
            // null.
            int entryIndex = Entry.BinarySearch(m_entries, index);
            if (entryIndex == -1)
            {
                return null;
            }

            var entry = m_entries[entryIndex];
            // Offset 0 is the entry's own row and child k sits at offset k+1. For example, with
            // start 5, index 7 maps to child 1.
            int childItemIndex = index - entry.StartIndex;
            if (childItemIndex == 0)
            {
                return entry.Item;
            }
            return entry.Children.GetItemAt(childItemIndex - 1);
        }

        public void CopyItems(int index, object[] array, int arrayIndex, int count)
        {
            // The range is clipped to Count. For example, index 8 with count 10 on 12 rows copies
            // rows 8 to 11.
            int lastIndex = Math.Min(m_fullCount, index + count) - 1;
            if (index > lastIndex)
            {
                return;
            }

            int entryIndex = Entry.BinarySearch(m_entries, index);
            while (entryIndex != -1)
            {
                var entry = m_entries[entryIndex];
                // With entries [0-3] and [4-4], index 2 and count 3 give lastIndex 4. The first
                // entry copies min(3-2+1, 3) = 2 rows (2 and 3), and the loop then continues at
                // index 4 with count 1 in the next entry.
                int entryCount = Math.Min(entry.LastItemIndex - index + 1, count);
                entry.CopyItems(index, array, arrayIndex, entryCount);
                if (entry.LastItemIndex < lastIndex)
                {
                    index += entryCount;
                    arrayIndex += entryCount;
                    count -= entryCount;
                    entryIndex += 1;
                    if (entryIndex >= m_entries.Length)
                    {
                        entryIndex = -1;
                    }
                }
                else
                {
                    entryIndex = -1;
                }
            }
        }

        /// <summary>
        /// Entries are laid out back to back: an expanded entry at start 0 with 3 children spans 0
        /// to 3, and the next entry starts at 4.
        /// </summary>
        public void Rebuild()
        {
            m_fullCount = 0;
            foreach (var entry in m_entries)
            {
                entry.SetStartIndex(m_fullCount);
                m_fullCount = entry.LastItemIndex + 1;
            }
        }

        [DebuggerDisplay("Group[{StartIndex}-{LastItemIndex}]")]
        public class Entry
        {
            private int m_startIndex;
            private int m_lastItemIndex;
            public readonly ObjectReference Item;
            public readonly IExpandableItem Expandable;
            public readonly IGridViewItemCollection Children;

            public Entry(ObjectReference item, IGridViewItemCollection children)
            {
                this.Item = item;
                this.Expandable = item as IExpandableItem;
                this.Children = children;
            }

            public int StartIndex
            {
                get
                {
                    return m_startIndex;
                }
            }

            public int LastItemIndex
            {
                get
                {
                    return m_lastItemIndex;
                }
            }

            public void SetStartIndex(int value)
            {
                m_startIndex = value;
                // A collapsed entry, a non-expandable item or a missing child collection occupies
                // only its own row.
                int childCount = Children != null && Expandable != null && Expandable.IsExpanded ? Children.Count : 0;
                m_lastItemIndex = m_startIndex + childCount;
            }

            /// <summary>
            /// Here index is absolute. At the entry's start it writes Item and then the first
            /// count-1 children; at a later index it starts at child offset index-start-1.
            /// </summary>
            public void CopyItems(int index, object[] array, int arrayIndex, int count)
            {
                if (count == 0)
                {
                    return;
                }

                if (index == m_startIndex)
                {
                    array[arrayIndex] = Item;
                    if (m_lastItemIndex > m_startIndex)
                    {
                        Children.CopyItems(0, array, arrayIndex + 1, count - 1);
                    }
                }
                else if (m_lastItemIndex > m_startIndex)
                {
                    Children.CopyItems(index - m_startIndex - 1, array, arrayIndex, count);
                }
            }

            /// <summary>
            /// Relies on Rebuild leaving the ranges ascending and non-overlapping. It returns the
            /// index of the entry whose range holds the value, or else the bitwise complement of
            /// the insertion point.
            /// </summary>
            public static int BinarySearch(Entry[] entries, int value)
            {
                int first = 0;
                int count = entries.Length;
                if (count == 0)
                {
                    return -1;
                }

                int left = first;
                for (int right = first + count - 1; left <= right;)
                {
                    int middle = left + ((right - left) >> 1);

                    int cmp = Compare(entries[middle], value);
                    if (cmp == 0)
                    {
                        return middle;
                    }

                    if (cmp < 0)
                    {
                        left = middle + 1;
                    }
                    else
                    {
                        right = middle - 1;
                    }
                }
                return ~left;
            }

            /// <summary>
            /// Returns 1 when the value lies before the entry's range, -1 after it, and 0 inside
            /// it, inclusive at both ends.
            /// </summary>
            static int Compare(Entry entries, int value)
            {
                if (value < entries.m_startIndex)
                {
                    return 1;
                }
                if (value > entries.m_lastItemIndex)
                {
                    return -1;
                }
                return 0;
            }
        }
    }
}
