/*
 * Keeps running confidence totals for a region mask and combines the totals of two masks when they
 * merge, so a mean or spread can be derived later.
 */
#region using

using calnera.objectstore.regionmask;

using System;
using System.Linq;

#endregion using

namespace AnalysisOperations.DL.docker
{
	class Confidence
	{
		public double ConfidenceSum;
		public double ConfidenceSquaredSum;
		public double Count;
		public string[] Tags;

		public static object AggregateConfidence(RegionMask3D r1, RegionMask3D r2)
		{
			var x = r1.Tag as Confidence;
			var y = r2.Tag as Confidence;

			// If only one mask carries a Confidence, that instance itself is returned, not a copy.
			if (x == null) return y;
			if (y == null) return x;

			return new Confidence
			{
				ConfidenceSum = x.ConfidenceSum + y.ConfidenceSum,
				ConfidenceSquaredSum = x.ConfidenceSquaredSum + y.ConfidenceSquaredSum,
				Count = x.Count + y.Count,
				Tags = x.Tags // The validator ensures only identical classes are merged
			};
		}
	}
}
