/*
 * Permits a merge only when both tags are non-empty string arrays with the same elements in the
 * same order, so ["a","b"] and ["b","a"] are refused. Mandatory validation makes DetermineMerges
 * consult it even when the calculator does not ask.
 */
using calnera.objectstore.regionmask;
using System;
using System.Linq;

namespace calnera.analysis.segmentation.mergers.validators
{
    public class MultiClassMergingValidator : MergingValidator
    {
        public override bool ValidationMandatory => true;

        public override bool MergeAllowed(RegionMask3D maskA, RegionMask3D maskB)
        {
            var classListA = maskA.Tag as string[];
            var classListB = maskB.Tag as string[];

            if (classListA == null || classListB == null || !classListA.Any() || !classListB.Any() || !classListA.SequenceEqual(classListB))
                return false;

            return true;
        }
    }
}
