/*
 * Permits a merge only when both tags are strings with equal content; a missing or non-string tag
 * on either mask refuses the merge.
 */
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.mergers.validators
{
    public class StringBasedMergingValidator : MergingValidator
    {
        public override bool ValidationMandatory => true;

        public override bool MergeAllowed(RegionMask3D maskA, RegionMask3D maskB)
        {
            if (maskA.Tag is string tagA)
                if (maskB.Tag is string tagB)
                    return tagA.Equals(tagB);

            return false;
        }
    }
}
