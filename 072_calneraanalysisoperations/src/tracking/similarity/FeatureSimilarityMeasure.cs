/*
 * Scores a pair by how much one stored feature value changes between the two entries, measured
 * against a tolerance that grows with the frame gap.
 */
using System;

using calnera.analysisoperations.tracking.model;

namespace calnera.analysisoperations.tracking.similarity
{
	internal class FeatureSimilarityMeasure : ISimilarityMeasure
	{
		/// <summary>
		/// Use index of where the feature is located in the tracking node data's feature array.
		/// </summary>
		public int FeatureIndex { get; set; }
		public double MaximumDeviation { get; set; }
		public bool Relative { get; set; }

		public double GetSimilarity(TrackEntry left, TrackEntry right)
		{
			double frameDistance = Math.Abs(left.Data.Frame - right.Data.Frame);

			double leftValue = left.Data.FeatureValues[FeatureIndex];
			// In relative mode MaximumDeviation is a percentage of the left value: 10 over 2
			// frames with a left value of 50 gives 0.1 × 2 × 50 = 10. In absolute mode the
			// tolerance is 2 × MaximumDeviation.
			double maximumDifference = Relative ? (MaximumDeviation / 100.0) * frameDistance * Math.Abs(leftValue) : frameDistance * MaximumDeviation;

			double difference = Math.Abs(right.Data.FeatureValues[FeatureIndex] - leftValue);

			// When the tolerance is zero (a zero gap, a zero deviation, or a zero left value in
			// relative mode), only an exact match scores 1.
			if(maximumDifference > 0)
				return 1.0 - (difference / maximumDifference);
			else
				return difference > 0 ? 0.0 : 1.0;
		}
	}
}
