/*
 * Scores a pair linearly from 1 at the same position down to 0 at MaximumDistance times the frame
 * gap. For example, a limit of 4 over 2 frames with a distance of 2 gives 0.75, and greater
 * distances score negative.
 */
using System;

using calnera.analysisoperations.tracking.model;

namespace calnera.analysisoperations.tracking.similarity
{
	internal class MaxDistanceBasedSimilarityMeasure : DistanceBasedSimilarityMeasure
	{
		public override double GetSimilarity(TrackEntry left, TrackEntry right)
		{
			var maxDistance = MaximumDistance * Math.Abs(left.Data.Frame - right.Data.Frame);
			return 1.0 - (left.Distance(right) / maxDistance);
		}
	}
}
