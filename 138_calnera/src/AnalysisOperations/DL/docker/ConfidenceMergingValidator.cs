/*
 * Lets two masks merge only when both carry a Confidence with non-empty class lists that are equal
 * in the same order; ValidationMandatory marks the check as required.
 */
#region using

using calnera.analysis.segmentation.mergers.validators;
using calnera.objectstore.regionmask;

using System.Linq;

#endregion using

namespace AnalysisOperations.DL.docker
{
	class ConfidenceMergingValidator : MergingValidator
	{
		public override bool ValidationMandatory => true;

		public override bool MergeAllowed(RegionMask3D maskA, RegionMask3D maskB)
		{
			if (maskA.Tag is not Confidence a || maskB.Tag is not Confidence b ||
				a.Tags is null || a.Tags.Length == 0 ||
				b.Tags is null || b.Tags.Length == 0 ||
				!a.Tags.SequenceEqual(b.Tags))
			{
				return false;
			}

			return true;
		}
	}
}
