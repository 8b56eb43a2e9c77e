/*
 * Turns two region masks into a numeric overlap score from three voxel counts: each mask's count
 * and their intersection count. Subclasses supply the scoring rule through the abstract
 * count-based Overlap. NumericOverlap converts the ImageRegion into GeometryBounds and dispatches
 * on OverlapType. Overlapping types crop both masks to that region, touching X or Y crops mask2
 * and shifts it one voxel toward negative X or Y, and touching Z compares two single planes. Every
 * path returns 0 when the intersection is empty, so subclass rules only ever see a nonzero
 * intersection count.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using System;

namespace calnera.analysis.segmentation.mergers.overlapcalculators
{
    /// <summary>
    /// An abstract base class for overlap calculators which are based on ther percentual overlap calculated with the voxel counts
    /// of two masks and their intersection count.
    /// </summary>
    public abstract class IntersectingVoxelCountBasedOverlapCalculator : OverlapCalculator
    {
        /// <summary>
        /// planeWise is true only when the counts come from two single planes (ZIntersection) and
        /// false for cropped 3D masks, so subclasses can tell area-based counts from volume-based
        /// ones.
        /// </summary>
        protected abstract double Overlap(long mask1VoxelCount, long mask2VoxelCount, long intersectionVoxelCount, bool planeWise);

        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
            return RegionMaskWorkingComplexity;
        }

        public override int MinimalOverlap { get { return 1; } }
        public override bool CroppingRequired { get { return true; } }
        public override bool IsMultiThreadingSafe { get { return false; } }

        public override double NumericOverlap(RegionMask3D mask1, RegionMask3D mask2, OverlapType type, ImageRegion intersectionRegion)
        {
            var workingRegion = new GeometryBounds
            {
                X1 = intersectionRegion.Left,
                X2 = intersectionRegion.Right,
                Y1 = intersectionRegion.Top,
                Y2 = intersectionRegion.Bottom,
                Z1 = intersectionRegion.Front,
                Z2 = intersectionRegion.Back
            };

            switch (type)
            {
                case OverlapType.OverlappingXAxis:
                case OverlapType.OverlappingYAxis:
                case OverlapType.OverlappingZAxis:
                    return Overlap(mask1, mask2, workingRegion);
                case OverlapType.TouchingXAxis:
                    return HorizontalIntersection(mask1, mask2, workingRegion, -1, 0);
                case OverlapType.TouchingYAxis:
                    return HorizontalIntersection(mask1, mask2, workingRegion, 0, -1);
                case OverlapType.TouchingZAxis:
                    return ZIntersection(mask1, mask2, workingRegion);
                default:
                    // Any OverlapType value outside the six listed ones is rejected rather than
                    // scored.
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }

        protected double HorizontalIntersection(RegionMask3D mask1, RegionMask3D mask2, GeometryBounds intersectionRegion, int xShift, int yShift)
        {
            // mask2 is cropped before the shift, so only voxels inside the region are moved. For
            // TouchingXAxis, a voxel at x=5 lands at x=4 and can then coincide with a mask1 voxel
            // at x=4.
            var croppedAndTranslatedMask2 = RegionMaskOperations3D.Translate(RegionMaskOperations3D.Crop(mask2, intersectionRegion), xShift, yShift, 0);

            return Overlap(mask1, croppedAndTranslatedMask2, intersectionRegion);
        }

        protected double ZIntersection(RegionMask3D mask1, RegionMask3D mask2, GeometryBounds intersectionRegion)
        {
            // Pairs the last Z plane of mask1 with the first Z plane of mask2; the
            // intersectionRegion argument is not used here.
            var mask2Plane1 = mask1.GetRegionMask(mask1.Z2);
            var mask2Plane2 = mask2.GetRegionMask(mask2.Z1);

            var intersectionCount = RegionMaskOperations.Intersection(mask2Plane1, mask2Plane2).GetVoxelCount();

            if (intersectionCount == 0) { return 0; }

            return Overlap(mask2Plane1.GetVoxelCount(), mask2Plane2.GetVoxelCount(), intersectionCount, true);
        }

        protected double Overlap(RegionMask3D mask1, RegionMask3D mask2, GeometryBounds intersectionRegion)
        {
            var croppedMask1 = RegionMaskOperations3D.Crop(mask1, intersectionRegion);
            var croppedMask2 = RegionMaskOperations3D.Crop(mask2, intersectionRegion);

            var intersectionCount = RegionMaskOperations3D.Intersection(croppedMask1, croppedMask2).GetVoxelCount();

            if (intersectionCount == 0) { return 0; }

            return Overlap(croppedMask1.GetVoxelCount(), croppedMask2.GetVoxelCount(), intersectionCount, false);
        }
    }
}
