using System;

namespace calnera.objectstore.regionmask
{
    /// <summary>
    /// Extremely simple scanline, that just remembers the start and end point of the scanline; does not
    /// store interruptions or empty points inside the scanline.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{First}-{Last}")]
    internal class SimpleScanline
    {
        private int m_first;
        private int m_last;
        bool m_empty = true;

        /// <summary>
        /// The first point of the scanline.
        /// </summary>
        public int First => m_first;

        /// <summary>
        /// The last point of the scanline.
        /// </summary>
        public int Last => m_last;

        /// <summary>
        /// Tests if the scanline has any values in it, yet.
        /// </summary>
        public bool IsEmpty => m_empty;

        /// <summary>
        /// Adds an x value to the scanline.
        /// </summary>
        public void Add(int x)
        {
            // The first value sets both ends, so no sentinel values are needed for an empty
            // scanline.
            if (m_empty)
            {
                m_first = x;
                m_last = x;
                m_empty = false;
                return;
            }

            m_first = Math.Min(m_first, x);
            m_last = Math.Max(m_last, x);
        }

        /// <summary>
        /// Adds an range  to the scanline.
        /// </summary>
        public void AddRange(int x1, int x2)
        {
            // The range is taken as given; x1 greater than x2 is not reordered.
            if(m_empty)
            {
                m_first = x1;
                m_last = x2;
                m_empty = false;
                return;
            }
            // Only the outer bounds are kept, so gaps between added ranges vanish.
            m_first = Math.Min(m_first, x1);
            m_last = Math.Max(m_last, x2);
        }
    }
}
