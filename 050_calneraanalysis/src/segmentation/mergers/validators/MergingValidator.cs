using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.objectstore.regionmask;


namespace calnera.analysis.segmentation.mergers.validators
{
    public class MergingValidator : BaseProcessingStep
    {
        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
            // The base validator does no work, so it adds nothing to the estimate.
            return 0; // virtual method has cost of 0
        }

        /// <summary>
        /// Request object is set from the owning Processing, before validation begins
        /// </summary>
        public virtual SegmentationInput Request { get; set; }

        /// <summary>
        /// should be called before MergeAllowed and ApplicableForMerging is called the first time
        /// e.g. to initialize some data structure, only once
        /// (want not to do this in Request, because we might not want to validate at all
        /// some validator might need a validator to work on)
        /// </summary>
        public virtual void Initialize()
        { }

        /// <summary>
        /// should be called when no more validation is need
        /// </summary>
        public virtual void Finish()
        { }

        /// <summary>
        /// True here; subclasses with shared state must return false so slices are merged one after
        /// another.
        /// </summary>
        public virtual bool IsMultiThreadingSafe
        {
            get { return true; }
        }

        /// <summary>
        /// should the validation be done before merging (e.g. class-based validation) - default: false - many validators don't need this validation
        /// </summary>
        public virtual bool ValidationMandatory
        {
            get { return false; }
        }

        /// <summary>
        /// checks if it is necessary to merge this mask or can be used directly in the final result
        /// e.g. mask big enough, margin to boundaries, ...
        /// can be useful for performance (less searches) or to save some merge-calcultions
        /// </summary>
        /// <param name="mask"></param>
        /// <returns></returns>
        public virtual bool ApplicableForMerging(RegionMask3D mask)
        {
            return true;
        }

        /// <summary>
        /// checks if these masks are allowed to be merged
        /// </summary>
        /// <param name="maskA"></param>
        /// <param name="maskB"></param>
        /// <returns></returns>
        public virtual bool MergeAllowed(RegionMask3D maskA, RegionMask3D maskB)
        {
            return true;
        }
    }
}
