/*
 * Treats no pair of masks as overlapping: it reports zero work, requires no validation and scores
 * every pair 0, so the inherited boolean Overlap is always false.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.mergers.overlapcalculators
{
    /// <summary>
    /// This class doesn't calculate any overlap.
    /// </summary>
    public class NoneOverlapCalculator : OverlapCalculator
    {
        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
            return 0;
        }

        public override bool ValidationRequired { get { return false; } }

        public override double NumericOverlap(RegionMask3D mask1, RegionMask3D mask2, OverlapType type, ImageRegion intersectionRegion)
        {
            return 0;
        }
    }
}
