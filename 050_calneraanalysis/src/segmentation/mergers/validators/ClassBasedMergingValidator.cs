using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.mergers.validators
{
    public class ClassBasedMergingValidator : MergingValidator
    {
        /// <summary>
        /// Validation runs even when the calculator does not ask for it, because objects of
        /// different classes must not merge.
        /// </summary>
        public override bool ValidationMandatory => true;

        public override bool MergeAllowed(RegionMask3D maskA, RegionMask3D maskB)
        {
            // Tags are compared with object.Equals, so two tags match if they are the same reference
            // or equal values.
            return object.Equals(maskA.Tag, maskB.Tag);
        }
    }
}
