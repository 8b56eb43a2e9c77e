using System;
using System.Collections.Generic;

using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace DeepLearningTrainer.util
{
    /// <summary>
    /// How much of a region the labelled objects cover.
    /// </summary>
    internal static class CoverageHelper
    {
        /// <summary>
        /// The fraction (0..1) of the pixels of <paramref name="bounds"/> inside any of the masks;
        /// a pixel in several masks counts once.
        /// </summary>
        public static double CoverageFromMasks(IEnumerable<RegionMask> masks, Bounds2D bounds)
        {
            long area = (long)bounds.SizeX * bounds.SizeY;
            if (area <= 0)
                return 0;
            var covered = new HashSet<long>();
            foreach (RegionMask mask in masks)
            {
                if (mask == null || !mask.Intersects(bounds))
                    continue;
                foreach ((int x, int y) in mask.Points())
                {
                    if (x >= bounds.X1 && x <= bounds.X2 && y >= bounds.Y1 && y <= bounds.Y2)
                        covered.Add((long)(y - bounds.Y1) * bounds.SizeX + (x - bounds.X1));
                }
            }
            return Math.Min(1.0, covered.Count / (double)area);
        }
    }
}
