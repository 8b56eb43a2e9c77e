/*
 * Two count-based rules that score overlap as the smaller of the two intersection fractions,
 * differing only in whether one or both fractions must reach Ratio.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using System;

namespace calnera.analysis.segmentation.mergers.overlapcalculators
{
    /// <summary>
    /// The overlaps will be calculated with at least one of both percentoges above the ratio.
    /// </summary>
    public class OneWayMajorityIntersectionBasedOverlapCalculator : IntersectingVoxelCountBasedOverlapCalculator
    {
        public double Ratio = 0.5;

        protected override double Overlap(long mask1VoxelCount, long mask2VoxelCount, long intersectionVoxelCount, bool planeWise)
        {
            var percentage1 = (double)intersectionVoxelCount / mask1VoxelCount;
            var percentage2 = (double)intersectionVoxelCount / mask2VoxelCount;

            // Example with counts 100 and 40 and intersection 30: the fractions are 0.3 and 0.75,
            // so with Ratio 0.5 this passes and returns 0.3.
            if (percentage1 < Ratio && percentage2 < Ratio) { return 0; }

            return Math.Min(percentage1, percentage2);
        }
    }

    /// <summary>
    /// The overlaps will be calculated for both percentoges above the ratio.
    /// </summary>
    public class MajorityIntersectionBasedOverlapCalculator : IntersectingVoxelCountBasedOverlapCalculator
    {
        public double Ratio = 0.5;

        protected override double Overlap(long mask1VoxelCount, long mask2VoxelCount, long intersectionVoxelCount, bool planeWise)
        {
            var percentage1 = (double)intersectionVoxelCount / mask1VoxelCount;
            var percentage2 = (double)intersectionVoxelCount / mask2VoxelCount;

            // Both fractions must reach Ratio, and a fraction exactly equal to Ratio passes. With
            // the same counts 100, 40 and 30, the 0.3 fraction fails and the result is 0.
            if (percentage1 < Ratio || percentage2 < Ratio) { return 0; }

            return Math.Min(percentage1, percentage2);
        }
    }
}
