using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.mergers.overlapcalculators
{
    /// <summary>
    /// This class is used by the Merger of the analysis segmentation package (calnera.analysis.segmentations.mergers). 
    /// It is used to calculate if two RegionMasks overlap in a special OverlapType. 
    /// Furthermore there are methods for validating the MergeMap depending on the overlap of the RegionMasks with the calculator.
    /// </summary>
    public abstract class OverlapCalculator : BaseProcessingStep
    {
        /// <summary>
        /// This method calculates the overlap numerical.
        /// The TouchingZAxis mask1 should be the RegionMask3D object of the second plane and mask2 the RegionMask3D object of the next plane.
        /// </summary>
        /// <param name="mask1">The first input mask.</param>
        /// <param name="mask2">The second input mask.</param>
        /// <param name="type">The overlap type.</param>
        /// <param name="intersectionRegion">The intersection region which is relevant for the overlap calculation (should be pre-calculated beforehand).</param>
        /// <returns>The overlap value (0 if masks don't overlap).</returns>
        public abstract double NumericOverlap(RegionMask3D mask1, RegionMask3D mask2, OverlapType type, ImageRegion intersectionRegion);

        public SegmentationInput Request
        {
            get;
            internal set;
        }

        public virtual bool CroppingRequired { get { return false; } }

        /// <summary>
        /// By default, merges found by a calculator are checked by the validator; subclasses may
        /// switch this off.
        /// </summary>
        public virtual bool ValidationRequired { get { return true; } }

        /// <summary>
        /// This value represents the amount of saved results handed over in the overlap method which are required to be overlapping to mark the mask overlap as true.
        /// </summary>
        public virtual int MinimalOverlap { get { return 0; } }
        public virtual bool IsMultiThreadingSafe { get { return true; } }

        /// <summary>
        /// This method calculates the overlap logical regarding the OverlapType.
        /// </summary>
        /// <param name="mask1">The first input mask.</param>
        /// <param name="mask2">The second input mask.</param>
        /// <param name="type">The overlap type.</param>
        /// <param name="intersectionRegion">The intersection region which is relevant for the overlap calculation (should be pre-calculated beforehand).</param>
        /// <returns>True if the masks are overlapping, false if they don't.</returns>
        public bool Overlap(RegionMask3D mask1, RegionMask3D mask2, OverlapType type, ImageRegion intersectionRegion)
        {
            // Any positive score counts as an overlap, so a calculator's ratio rules decide the
            // outcome by whether they return 0.
            return NumericOverlap(mask1, mask2, type, intersectionRegion) > 0;
        }
    }
}
