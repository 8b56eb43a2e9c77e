/*
 * Scores overlap as a plain yes/no, returning 1 when two region masks share at least one voxel and
 * 0 otherwise, without counting voxels. Overlapping types test the full masks directly. Touching X
 * or Y crops mask2 to the intersection region and shifts it one voxel toward negative X or Y
 * before testing. Touching Z tests mask1's last plane against mask2's first plane. It reports no
 * validation requirement, which the plane-wise merger combines with the validator's own flag.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.mergers.overlapcalculators
{
    /// <summary>
    /// This class calculates the overlap based on a region mask intersection.
    /// </summary>
    public class IntersectionBasedOverlapCalculator : OverlapCalculator
    {
        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
           return 0.005000000000000001;
        }

        /// <summary>
        /// This value represents the amount of voxels which are required to be overlapped to mark the mask overlap as true.
        /// </summary>
        public override int MinimalOverlap { get { return 1; } }

        public override bool ValidationRequired { get { return false; } }

        public override double NumericOverlap(RegionMask3D mask1, RegionMask3D mask2, OverlapType type, ImageRegion intersectionRegion)
        {
            switch (type)
            {
                case OverlapType.OverlappingXAxis:
                case OverlapType.OverlappingYAxis:
                case OverlapType.OverlappingZAxis:
                    // For overlapping types the intersectionRegion is ignored and the uncropped
                    // masks are tested against each other.
                    return RegionMaskOperations3D.Intersect(mask1, mask2) ? 1 : 0;
                case OverlapType.TouchingXAxis:
                    return HorizontalIntersection(mask1, mask2, intersectionRegion, -1, 0) ? 1 : 0;
                case OverlapType.TouchingYAxis:
                    return HorizontalIntersection(mask1, mask2, intersectionRegion, 0, -1) ? 1 : 0;
                case OverlapType.TouchingZAxis:
                    return ZIntersection(mask1, mask2, intersectionRegion) ? 1 : 0;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(type));
            }
        }

        private bool HorizontalIntersection(RegionMask3D mask1, RegionMask3D mask2, ImageRegion intersectionRegion, int xShift, int yShift)
        {
            // Only mask2 is cropped; mask1 stays whole, so any mask1 voxel can match a shifted
            // mask2 voxel that came from inside the region.
            var croppedAndTranslatedMask2 = RegionMaskOperations3D.Translate(RegionMaskOperations3D.Crop(mask2, new GeometryBounds
            {
                X1 = intersectionRegion.Left,
                X2 = intersectionRegion.Right,
                Y1 = intersectionRegion.Top,
                Y2 = intersectionRegion.Bottom,
                Z1 = intersectionRegion.Front,
                Z2 = intersectionRegion.Back
            }), xShift, yShift, 0);

            return RegionMaskOperations3D.Intersect(mask1, croppedAndTranslatedMask2);
        }

        /// <summary>
        /// As in the count-based variant, the intersectionRegion argument goes unused and only the
        /// two facing planes are compared.
        /// </summary>
        private bool ZIntersection(RegionMask3D mask1, RegionMask3D mask2, ImageRegion intersectionRegion)
        {
            var mask2Plane1 = mask1.GetRegionMask(mask1.Z2);
            var mask2Plane2 = mask2.GetRegionMask(mask2.Z1);

            return RegionMaskOperations.Intersect(mask2Plane1, mask2Plane2);
        }
    }
}
