/*
 * Collects spans per row in a ConcurrentDictionary keyed by y, so rows may be added in any order.
 * GetRegionMask derives the bounds from all rows, then builds one Scanline per row from the lowest
 * to the highest y. Rows that received no span become Scanline.Empty.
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
    public class RegionMaskBuilderConcurrent : IRegionMaskBuilder
    {
        private ConcurrentDictionary<int, List<ScanlineItem>> m_scanlines = new ConcurrentDictionary<int, List<ScanlineItem>>();

        public void Add(int y, ScanlineItem item)
        {
            m_scanlines.GetOrAdd(y, a => new List<ScanlineItem>()).Add(item);
        }

        public RegionMask GetRegionMask()
        {
            if (m_scanlines.Count == 0)
                return RegionMask.Empty;

            int x1 = int.MaxValue, x2 = int.MinValue;
            int y1 = int.MaxValue, y2 = int.MinValue;
            foreach (var keyItemPair in m_scanlines)
            {
                // The x bounds read only each row's first X1 and last X2, so they are correct only
                // when each row's spans are added in ascending x order.
                x1 = Math.Min(x1, keyItemPair.Value.First().X1);
                x2 = Math.Max(x2, keyItemPair.Value.Last().X2);
                y1 = Math.Min(y1, keyItemPair.Key);
                y2 = Math.Max(y2, keyItemPair.Key);
            }

            var bounds = new geometry.Bounds2D(x1, y1, x2, y2);
            var scanlines = new Scanline[bounds.SizeY];
            // The loop fills one slot per row from y1 through y2, and i is the row's offset from
            // y1.
            for (int y = y1, i = 0; y <= y2; y++, i++)
            {
                List<ScanlineItem> scanline;
                if (m_scanlines.TryGetValue(y, out scanline))
                {
                    scanlines[i] = new Scanline(scanline.ToArray());
                }
                else
                    scanlines[i] = Scanline.Empty;
            }
            return new RegionMask(bounds, scanlines);
        }
    }
}
