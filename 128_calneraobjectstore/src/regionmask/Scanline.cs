using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.regionmask
{
    /// <summary>
    /// A scanline value type.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("X1={X1},X2={X2}")]
    public struct ScanlineItem
    {
        /// <summary>
        /// The left border of the scanline.
        /// </summary>
        public int X1;

        /// <summary>
        /// The right border of the scanline.
        /// </summary>
        public int X2;

        /// <summary>
        /// The empty value.
        /// </summary>
        public static readonly ScanlineItem Empty = new ScanlineItem { X1 = 0, X2 = -1};

        /// <summary>
        /// Gets the number of pixels in this ScanlineItem.
        /// </summary>
        public int Count
        {
            get
            {
                // Inclusive bounds: 3 to 5 counts 3 pixels; Empty gives 0.
                return X2 - X1 + 1;
            }
        }

        /// <summary>
        /// Comparison operator.
        /// </summary>
        public static bool operator ==(ScanlineItem left, ScanlineItem right)
        {
            return left.X1 == right.X1 && left.X2 == right.X2;
        }

        /// <summary>
        /// Comparison operator.
        /// </summary>
        public static bool operator !=(ScanlineItem left, ScanlineItem right)
        {
            return left.X1 != right.X1 || left.X2 != right.X2;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (!(obj is ScanlineItem other))
                return false;

            return other.X1 == X1 && other.X2 == X2;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            var hashCode = 1001978625;
            hashCode = hashCode * -1521134295 + X1;
            hashCode = hashCode * -1521134295 + X2;
            return hashCode;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return "{" + X1 + "-" + X2 + "}";
        }
    }

    /// <summary>
    /// A list of ScanLineItems. Representing the shape of a RegionMask for a specific Y value.
    /// </summary>
    public class Scanline : IEnumerable<int>
    {
        /// <summary>
        /// Class for enumerating scanlines. Use scanline directly in foreach.
        /// </summary>
        public class Enumerator : IEnumerator<int>
        {
            private int m_index1;
            private int m_index2;
            private int m_current;
            private ScanlineItem[] m_items;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="scanline">The scanline.</param>
            public Enumerator(Scanline scanline)
            {
                m_items = scanline.Items;
                m_index1 = 0;
                m_index2 = 0;
                m_current = 0;
            }

            /// <inheritdoc />
            int IEnumerator<int>.Current => m_current;

            /// <inheritdoc />
            object IEnumerator.Current => m_current;

            /// <inheritdoc />
            public void Dispose()
            {
            }

            /// <inheritdoc />
            public bool MoveNext()
            {
                // Walks every pixel of every run in order, e.g. runs 1-2 and 5-5 yield 1, 2, 5.
                while(m_index1 < m_items.Length)
                {
                    var current = m_items[m_index1];
                    // m_index2 counts pixels already returned from the run at m_index1; it resets
                    // when moving to the next run.
                    if (m_index2 < current.Count)
                    {
                        m_current = current.X1 + m_index2;

                        ++m_index2;

                        return true;
                    }

                    ++m_index1;
                    m_index2 = 0;
                }
          
                return false; 
            } 

            /// <inheritdoc />
            public void Reset()
            {
                m_index1 = 0;
                m_index2 = 0;
                m_current = 0;
            }
        }

        /// <summary>
        /// The empty value.
        /// </summary>
        public static readonly Scanline Empty = new Scanline(new ScanlineItem[0]);

        private ScanlineItem[] m_items;

        /// <summary>
        /// Create a scanline with only one item, that goes from x1 to x2.
        /// </summary>
        public static Scanline Full(int x1, int x2)
        {
            return new Scanline(new[] { new ScanlineItem { X1 = x1, X2 = x2 } });
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Scanline(params ScanlineItem[] items)
        {
            m_items = items;
        }

        /// <summary>
        /// Gets the scanline items.
        /// </summary>
        /// <value>
        /// The items.
        /// </value>
        public ScanlineItem[] Items => m_items;

        /// <summary>
        /// Count of voxels overall across all items.
        /// </summary>
        public long GetVoxelCount()
        {
            long count = 0;
            foreach (var i in m_items)
                count += i.Count;

            return count;
        }
        /// <summary>
        /// Gets the left border of the scanline.
        /// </summary>
        /// <value>
        /// The x1 border. Or <code>0</code> if it is empty.
        /// </value>
        public int X1
        {
            get
            {
                // An empty scanline reports 0, indistinguishable from a run starting at 0, so
                // check IsEmpty first.
                if (IsEmpty())
                    return 0;

                return m_items[0].X1;
            }
        }

        /// <summary>
        /// Gets the right border of the scanline.
        /// </summary>
        /// <value>
        /// The x2 border. Or <code>0</code> if it is empty.
        /// </value>
        public int X2
        {
            get
            {
                if (IsEmpty())
                    return 0;

                return m_items[m_items.Length - 1].X2;
            }
        }

        /// <summary>
        /// Determines if the scanline has any items.
        /// </summary>
        /// <returns>True, if has any items.</returns>
        public bool IsEmpty()
        {
            return m_items.Count() == 0;
        }

        /// <summary>
        /// Determines if the scanline contains any items with the position x.
        /// </summary>
        /// <returns>True, if the position is within the bounds of an item.</returns>
        public bool Contains(int x)
        {
            foreach (var item in m_items)
            {
                // Runs are assumed sorted by X1, so the search stops at the first run starting
                // past x.
                if (x < item.X1)
                    break;

                if (item.X2 >= x)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if the position x is at the border of the items.
        /// </summary>
        /// <returns>True, if x or a neighboring value is not within any item.</returns>
        public bool IsAtBorder(int x)
        {
            // Also true when x itself is outside all runs, as long as a neighbour is.
            if (!Contains(x - 1))
                return true;

            if (!Contains(x + 1))
                return true;

            return false;
        }

        /// <inheritdoc />
        public override string ToString()
        {
           return "{" + string.Join(",", m_items.Select(i => i.X1 + "-" + i.X2)) + "}";
        }

        IEnumerator<int> IEnumerable<int>.GetEnumerator()
        {
            return new Enumerator(this);
        }

        public IEnumerator<int> GetEnumerator() => new Enumerator(this); // foreach over a scanline's x positions (104's surface scans)

        // Needed for extended IEnumerable<int> interface.
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator(this);
        }
    }

    /// <summary>
    /// Class to build a scanline.
    /// </summary>
    public class ScanlineBuilder
    {
        private List<ScanlineItem> m_items = new List<ScanlineItem>();

        private bool started = false;
        private int m_x1;
        private int m_x2;

        /// <summary>
        /// Add a single value to the scanline.  
        /// </summary>
        /// <param name="x">The position on the horizontal axes.</param>
        public void Add(int x)
        {
            // The run being extended is kept in m_x1..m_x2 and only pushed into m_items when a gap
            // appears or the scanline is fetched.
            if (!started)
            {
                m_x1 = x;
                m_x2 = x;
                started = true;
                return;
            }

            // A gap of at least one pixel starts a new run; an adjacent x (m_x2 + 1) extends the
            // open run, so 3,4,6 gives runs 3-4 and 6-6.
            if (x > (m_x2 + 1))
            {
                m_items.Add(new ScanlineItem { X1 = m_x1, X2 = m_x2 });
                m_x1 = x;
                m_x2 = x;
            }
            else if(x < m_x1)
                throw new ArgumentOutOfRangeException("x", "Items can only be added after the start of the last item.");
            else if (x > m_x2)
                m_x2 = x;
        }

        /// <summary>
        /// Add a range to the scanline.
        /// </summary>
        /// <param name="x1">The position of the left side in the horizontal axes.</param>
        /// <param name="x2">The position of the right side in the horizontal axes.</param>
        public void Add(int x1, int x2)
        {
            Add(x1);
            // Only the open run's end is widened; a range that bridges a later gap is not split,
            // so x2 must be no less than x1 for a sensible run.
            m_x2 = Math.Max(m_x2, x2);
        }

        /// <summary>
        /// Add a range to the scanline.
        /// </summary>
        /// <param name="item">The range to add.</param>
        public void Add(ScanlineItem item)
        {
            Add(item.X1, item.X2);
        }

        /// <summary>
        /// Adds all range values of an scanline iterator to the scanline.
        /// </summary>
        /// <param name="it">The iterator providing the ranges.</param>
        internal Scanline GetScanline(ScanlineIterator it)
        {
            // The iterator is read before the first Next call, so it must already point at a valid
            // range.
            do
            {
                Add(it.X1, it.X2);
            } while (it.Next());

            return GetScanline();
        }

        /// <summary>
        /// Gets the result scanline.
        /// </summary>
        public Scanline GetScanline()
        {
            if (!started)
                return Scanline.Empty;

            // Adds the open run to the list, so calling GetScanline twice would append it a second
            // time.
            m_items.Add(new ScanlineItem { X1 = m_x1, X2 = m_x2 });

            return new Scanline(m_items.ToArray());
        }

        /// <summary>
        /// Determines if the scanline contains any items with the position x.
        /// </summary>
        /// <returns>True, if the position is within the bounds of an item.</returns>
        public bool Contains(int x)
        {
            if (!started)
                return false;

            // Points before the open run can only be in the finished runs; points from m_x1 on are
            // tested against the open run alone.
            if (x < m_x1)
            {
                foreach (var item in m_items)
                {
                    if (x < item.X1)
                        break;

                    if (item.X2 >= x)
                        return true;
                }

                return false;
            }

            return x <= m_x2;
        }
    }
}
