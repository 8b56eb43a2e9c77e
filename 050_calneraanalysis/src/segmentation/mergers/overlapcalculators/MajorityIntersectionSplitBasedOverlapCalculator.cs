/*
 * Four count-based rules that judge overlap separately for the larger and the smaller mask, so a
 * small piece split off a big object can still merge. Each compares the larger mask's intersection
 * fraction against one threshold and the smaller mask's against another, and returns the smaller
 * mask's fraction when the test passes. Equal counts take the else branch, treating mask1 as the
 * smaller one. The size-aware variant first converts a physical maximum size into a voxel limit
 * and decides oversized pairs outright.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.utils;
using System;

namespace calnera.analysis.segmentation.mergers.overlapcalculators
{
    /// <summary>
    /// The overlaps will be calculated with at least one of both percentoges above the ratio.
    /// Objects with size diffrence build because of an split will have an overlap.
    /// </summary>
    public class OneWaySplitMajorityIntersectionBasedOverlapCalculator : IntersectingVoxelCountBasedOverlapCalculator
    {
        public double RatioForLargerObject = 0.501;

        public double RatioForSmallerObject = 0.95;

        protected override double Overlap(long mask1VoxelCount, long mask2VoxelCount, long intersectionVoxelCount, bool planeWise)
        {
            var percentage1 = (double)intersectionVoxelCount / mask1VoxelCount;
            var percentage2 = (double)intersectionVoxelCount / mask2VoxelCount;

            // Example: counts 100 and 40 with intersection 38 give fractions 0.38 and 0.95. The
            // larger mask misses 0.501 but the smaller meets 0.95, so 0.95 is returned.
            if (mask1VoxelCount > mask2VoxelCount)
            {
                if (percentage1 >= RatioForLargerObject || percentage2 >= RatioForSmallerObject)
                {
                    return percentage2;
                }
            }
            else
            {
                if (percentage1 >= RatioForSmallerObject || percentage2 >= RatioForLargerObject)
                {
                    return percentage1;
                }
            }
            return 0;

        }
    }

    /// <summary>
    /// The overlaps will be calculated for both percentoges above the ratio.
    /// Objects with size diffrence build because of an split will have an overlap.
    /// </summary>
    public class SplitMajorityIntersectionBasedOverlapCalculator : IntersectingVoxelCountBasedOverlapCalculator
    {
        public double RatioForLargerObject = 0.2;

        public double RatioForSmallerObject = 0.5;

        protected override double Overlap(long mask1VoxelCount, long mask2VoxelCount, long intersectionVoxelCount, bool planeWise)
        {
            var percentage1 = (double)intersectionVoxelCount / mask1VoxelCount;
            var percentage2 = (double)intersectionVoxelCount / mask2VoxelCount;

            // Example: counts 100 and 40 with intersection 30 give 0.3 and 0.75. These reach 0.2
            // and 0.5 respectively, so 0.75 is returned.
            if (mask1VoxelCount > mask2VoxelCount)
            {
                if (percentage1 < RatioForLargerObject || percentage2 < RatioForSmallerObject) { return 0; }
                return percentage2;
            }
            else
            {
                if (percentage1 < RatioForSmallerObject || percentage2 < RatioForLargerObject) { return 0; }
                return percentage1;
            }
        }
    }

    /// <summary>
    /// The overlaps will be calculated for both percentoges above the ratio or one of the masks has a size greater than the maximum allowed.
    /// Objects with size diffrence build because of an split will have an overlap.
    /// </summary>
    public class SplitMajoritySizeIntersectionBasedOverlapCalculator : IntersectingVoxelCountBasedOverlapCalculator
    {
        public double RatioForLargerObject
        {
            get { return m_settings.RatioForLargerObject; }
            set { m_settings.RatioForLargerObject = value; }
        }

        public double RatioForSmallerObject
        {
            get { return m_settings.RatioForSmallerObject; }
            set { m_settings.RatioForSmallerObject = value; }
        }

        public double ForSureRatioForSmallerObject
        {
            get { return m_settings.ForSureRatioForSmallerObject; }
            set { m_settings.ForSureRatioForSmallerObject = value; }
        }

        public UnitSetting MaximumObjectSize
        {
            get { return m_settings.MaximumObjectSize; }
            set
            {
                if (!ReferenceEquals(MaximumObjectSize, value))
                {
                    m_settings.MaximumObjectSize = value;
                }
            }
        }

        /// <summary>
        /// Backing store for the four public threshold properties, holding their default values.
        /// </summary>
        private SplitMajoritySizeSettings m_settings = new SplitMajoritySizeSettings();

        protected override double Overlap(long mask1VoxelCount, long mask2VoxelCount, long intersectionVoxelCount, bool planeWise)
        {
            // Request must be set before scoring, because the voxel limit is derived from the
            // input extent's pixel size.
            Extent inputExtent = Request.InputVoxelStorage.Extent;
            var pixelSize = inputExtent.PixelSize;
   
            double voxelLimit = 0.0;
            // Plane-wise counts are compared against an area limit in pixels and 3D counts against
            // a volume limit in voxels. For example, a volume of 8 with pixel size 2 on each axis
            // gives a limit of 1 voxel.
            if (planeWise)
            {
                voxelLimit = MaximumObjectSize.GetArea() / (pixelSize.X * pixelSize.Y);
            }
            else
            {
                voxelLimit = MaximumObjectSize.GetVolume() / (pixelSize.X * pixelSize.Y * pixelSize.Z);
            }
            

            // If either mask exceeds the limit, the ratios are skipped: the score is 1 only when
            // both exceed it and 0 when just one does.
            if (mask1VoxelCount > voxelLimit || mask2VoxelCount > voxelLimit)
            {
                return mask1VoxelCount > voxelLimit && mask2VoxelCount > voxelLimit ? 1 : 0;
            }
            
            var percentage1 = (double)intersectionVoxelCount / mask1VoxelCount;
            var percentage2 = (double)intersectionVoxelCount / mask2VoxelCount;

            if (mask1VoxelCount > mask2VoxelCount)
            {
                // Shortcut before the ratio tests: with counts 100 and 40, the smaller mask needs
                // more than 36 shared voxels at the 0.9 default to score 1 outright.
                if (intersectionVoxelCount > mask2VoxelCount * ForSureRatioForSmallerObject) { return 1; }
                if (percentage1 < RatioForLargerObject || percentage2 < RatioForSmallerObject) { return 0; }
                return percentage2;
            }
            else
            {
                if (intersectionVoxelCount > mask1VoxelCount * ForSureRatioForSmallerObject) { return 1; }
                if (percentage1 < RatioForSmallerObject || percentage2 < RatioForLargerObject) { return 0; }
                return percentage1;
            }
        }

        private class SplitMajoritySizeSettings
        {
            public double RatioForLargerObject = 0.2;
            public double RatioForSmallerObject = 0.5;
            public double ForSureRatioForSmallerObject = 0.9;
            /// <summary>
            /// The default maximum size is a volume unit setting with value 1, and plane-wise
            /// scoring calls GetArea on this same setting.
            /// </summary>
            public UnitSetting MaximumObjectSize = new UnitSetting { Type = UnitType.Volume, Value = 1 };
        }
    }
}
