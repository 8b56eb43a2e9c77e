/*
 * Gathers the left and right edge coordinates of one row, in any order, added together or
 * separately, and compiles them into a Scanline. Compile pairs the i-th smallest left edge with
 * the i-th smallest right edge and merges each span into the previous one when they touch or
 * overlap. Edges left over on the longer list are dropped.
 */
using System;
using System.Collections.Generic;

namespace calnera.objectstore.regionmask
{
    [System.Diagnostics.DebuggerDisplay("{DebugInfo}")]
    class IntermediateScanline
    {
        List<int> m_left = new List<int>();
        List<int> m_right = new List<int>();

        public void Add(int left, int right)
        {
            m_left.Add(left);
            m_right.Add(right);
        }

        public void AddLeft(int item)
        {
            m_left.Add(item);
        }

        public void AddRight(int item)
        {
            m_right.Add(item);
        }

        public bool IsEmpty
        {
            get
            {
                return m_left.Count == 0 && m_right.Count == 0;
            }
        }

        public IList<int> Left => m_left;

        public IList<int> Right => m_right;


        public Scanline Compile()
        {
            // Sorting happens in place, so Left and Right show sorted order afterwards. Lefts
            // {5,0} and rights {7,2} become the spans [0,2] and [5,7].
            m_left.Sort();
            m_right.Sort();

            int itemCount = Math.Min(m_left.Count, m_right.Count);
            var items = new List<ScanlineItem>();
            for (int i = 0; i < itemCount; i++)
            {
                ScanlineItem item;
                item.X1 = m_left[i];
                item.X2 = m_right[i];
                AddItem(items, item);
            }
            return new Scanline(items.ToArray());
        }
        private static int FindIndex(int[] values, int startIndex, int minValue)
        {
            for (int i = startIndex; i < values.Length; i++)
            {
                if (values[i] >= minValue) return i;
            }
            return -1;
        }

        private static void AddItem(List<ScanlineItem> list, ScanlineItem item)
        {
            if (list.Count == 0)
            {
                list.Add(item);
                return;
            }

            ScanlineItem lastItem = list[list.Count - 1];

            // Spans are adjacent when the previous end plus one reaches the new start, so [0,2]
            // and [3,7] merge into [0,7]. Taking the new end is correct because the right edges
            // are sorted.
            if (lastItem.X2 + 1 >= item.X1)
            {
                lastItem.X2 = item.X2;
                list[list.Count - 1] = lastItem;
                return;
            }
            list.Add(item);
        }

        internal string DebugInfo
        {
            get
            {
                return string.Format("L:{0};R:{1}", string.Join(",", m_left), string.Join(",", m_right));
            }
        }
    }
}
