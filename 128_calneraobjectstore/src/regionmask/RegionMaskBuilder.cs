/*
 * Builds a RegionMask row by row. Spans must arrive with non-decreasing y, and the current row
 * collects its spans in a ScanlineBuilder. Moving to a higher y finishes that row into m_scanlines
 * and pads any skipped rows with Scanline.Empty. The min/max fields track the running bounds, and
 * GetRegionMask appends the open row before it builds the mask.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.regionmask
{
    /// <summary>
    /// Represents a region mask builder that wraps a <see cref="ScanlineBuilder"/> for easy creation of <see cref="RegionMask"/>s.
    /// </summary>
    public class RegionMaskBuilder : IRegionMaskBuilder
    {
        private bool started;

        /// <summary>
        /// The x and y bounds start at extreme values so the first Math.Min or Math.Max replaces
        /// them.
        /// </summary>
        private int m_x1 = int.MaxValue;

        private int m_x2 = int.MinValue;

        private int m_y1 = int.MaxValue;

        private int m_y2 = int.MinValue;

        private ScanlineBuilder m_builder;

        /// <summary>
        /// Holds the finished rows at index y - m_y1; the row at m_y2 is still open in m_builder.
        /// </summary>
        private List<Scanline> m_scanlines = new List<Scanline>();

        public void Add(int x, int y)
        {
            // A single pixel is stored as a span whose start and end are both x.
            Add(y, x, x);
        }

        public void Add(int y,int x1,int x2)
        {
            if (!started)
            {
                started = true;
                m_x1 = x1;
                m_y1 = y;
                m_y2 = y;
                m_builder = new ScanlineBuilder();
            }
            else if (y > m_y2)
            {
                m_scanlines.Add(m_builder.GetScanline());
                // Example: if the last row is 10 and the new y is 13, row 10 is stored, then rows
                // 11 and 12 are stored as empty.
                for (int i = m_y2 + 1; i < y; i++)
                {
                    m_scanlines.Add(Scanline.Empty);
                }
                m_y2 = y;
                m_builder = new ScanlineBuilder();
            }
            else if (y < m_y2)
                throw new ArgumentOutOfRangeException("y","Items can only be added to or after the last scanline.");
            
            m_builder.Add(x1, x2);
            m_x1 = Math.Min(m_x1, x1);
            m_x2 = Math.Max(m_x2, x2);
        }

        public void Add(int y, ScanlineItem item)
        {
            Add(y, item.X1, item.X2);
        }

        public RegionMask GetRegionMask()
        {
            if (!this.started)
            {
                return RegionMask.Empty;
            }
            this.m_scanlines.Add(this.m_builder.GetScanline());
            return new RegionMask(new geometry.Bounds2D(this.m_x1, this.m_y1, this.m_x2, this.m_y2), this.m_scanlines.ToArray());
        }

        public bool Contains(int x, int y)
        {
            if (!this.started)
            {
                return false;
            }
            if (y < this.m_y1 || y > this.m_y2)
            {
                return false;
            }
            // Rows below m_y2 are already finished in the list; for example, m_y1 = 10 and y = 12
            // read index 2.
            if (y < this.m_y2)
            {
                return this.m_scanlines[y - this.m_y1].Contains(x);
            }
            return this.m_builder.Contains(x);
        }
    }
}
