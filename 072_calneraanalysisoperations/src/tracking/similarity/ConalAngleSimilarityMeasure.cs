/*
 * Scores a candidate by comparing two directions from the last node: the direction to the
 * candidate and the direction to a position predicted by
 * LinearRegressionSimilarityMeasure.EstimatePosition. Both the angle tolerance and the distance
 * tolerance grow with the frame gap. The result is the larger of an angle term and a
 * short-distance term.
 */
using System;

using calnera.analysisoperations.tracking.model;
using System.Linq;

using calnera.analysis.core;

namespace calnera.analysisoperations.tracking.similarity
{
	internal class ConalAngleSimilarityMeasure : DistanceBasedSimilarityMeasure
	{
		public double MaximumAngle { get; set; }
		public int NumberOfTimePoints { get; set; }

		public override double GetSimilarity(TrackEntry left, TrackEntry right)
		{
			// This guard also keeps EstimatePosition from being called on a parentless node.
			if(!left.HasParents) // Root has no similarity, just connect
				return 1.0;

			// Either use linear regression (previous points) or all parent nodes to compute a predicted location for current entry
			var predictedPoint = LinearRegressionSimilarityMeasure.EstimatePosition(left, right.Data.T, NumberOfTimePoints);
			if(predictedPoint == null)
				return 0.0;

			// Then compute the angle between predicted and actual movement vectors to current entry
			double predictedX = predictedPoint.Value.X - left.Data.X;
			double predictedY = predictedPoint.Value.Y - left.Data.Y;
			double predictedZ = predictedPoint.Value.Z - left.Data.Z;
			double predictedLength = Math.Sqrt(predictedX * predictedX + predictedY * predictedY + predictedZ * predictedZ);
			// A zero-length prediction vector stays zero, so its dot product is 0 and the angle
			// works out to π/2.
			if(predictedLength != 0.0)
			{
				predictedX /= predictedLength;
				predictedY /= predictedLength;
				predictedZ /= predictedLength;
			}

			double actualX = right.Data.X - left.Data.X;
			double actualY = right.Data.Y - left.Data.Y;
			double actualZ = right.Data.Z - left.Data.Z;
			double actualLength = Math.Sqrt(actualX * actualX + actualY * actualY + actualZ * actualZ);
			if(actualLength != 0.0)
			{
				actualX /= actualLength;
				actualY /= actualLength;
				actualZ /= actualLength;
			}

			double dot = predictedX * actualX + predictedY * actualY + predictedZ * actualZ;
			// Clamping keeps Acos inside its domain when rounding pushes the dot product slightly
			// past ±1.
			double angle = dot >= 1.0 ? 0.0 : dot <= -1.0 ? Math.PI : Math.Acos(dot);

			int frameDistance = Math.Abs(left.Data.Frame - right.Data.Frame);
			double maximumAngle = MaximumAngle * frameDistance;
			// Example: MaximumAngle 1.0 and a two-frame gap allow 2.0, so an angle of 0.5 gives 1
			// − 0.5 / 2 = 0.75.
			double angleComponent = 1.0 - Math.Abs(angle) / maximumAngle;

			double maxDistance = MaximumDistance * frameDistance;
			// Only a tenth of the gap-scaled distance is allowed. Example: MaximumDistance 10, a
			// one-frame gap and a distance of 0.5 give 1 − 0.5 / 1 = 0.5.
			double distanceComponent = 1.0 - Math.Abs(left.Distance(right)) / (maxDistance * 0.1);

			// Either term on its own can make the pair acceptable, so a candidate that barely
			// moved can score well even if it points the wrong way.
			return Math.Max(angleComponent, distanceComponent);
		}
	}
}
