/*
 * Predicts where a track should be at the candidate's time by fitting a line through the node and
 * its recent ancestors, then scores the candidate by its distance from that prediction.
 * ConalAngleSimilarityMeasure uses the same position estimate.
 */
using System;
using System.Collections.Generic;

using calnera.analysisoperations.tracking.model;

using System.Linq;
using calnera.analysisoperations.util;
using calnera.analysis.core;

namespace calnera.analysisoperations.tracking.similarity
{
	internal class LinearRegressionSimilarityMeasure : DistanceBasedSimilarityMeasure
	{
		public int NumberOfTimePoints { get; set; }

		public override double GetSimilarity(TrackEntry left, TrackEntry right)
		{
			// EstimatePosition must not receive a parentless entry, because Max over an empty
			// parent list throws.
			if(!left.HasParents) // Root has no similarity, just connect
				return 1.0;

			var point = EstimatePosition(left, right.Data.T, NumberOfTimePoints);
			if(point == null)
				return 0.0;

			var maxDistance = MaximumDistance * Math.Abs(left.Data.Frame - right.Data.Frame);
			// Example: MaximumDistance 5 and a two-frame gap allow 10, so a candidate 4 away from
			// the prediction scores 0.6; anything beyond 10 scores negative.
			return 1.0 - (right.Distance(point.Value) / maxDistance);
		}

		public static Point3DF? EstimatePosition(TrackEntry entry, double t, int numberOfTimePoints)
		{
			// Use max frame of single parents to determine how many parents are needed to compute predicted position
			// This is needed for merged tracks since the regression otherwise would not start from the segment's current frame
			var maxParentFrame = entry.Parents.OfType<TrackEntry>().Max(parent => parent.Data.Frame);
			// Example: an entry at frame 10 with 3 time points aims for frame 7. If its latest
			// parent sits at frame 5 across a gap, the target drops to 5 so that parent is still
			// used.
			int targetFrame = Math.Min(entry.Data.Frame - numberOfTimePoints, maxParentFrame);

			HashSet<TrackEntry> parents = new HashSet<TrackEntry>();
			Queue<TrackEntry> queue = new Queue<TrackEntry>();

			parents.Add(entry);
			queue.Enqueue(entry);

			while(queue.Count > 0)
			{
				TrackEntry node = queue.Dequeue();
				if(!node.HasParents)
					continue;

				// The set stops ancestors shared by split and merged branches from being added
				// twice; the entry itself is always one of the fitted points.
				foreach(var parent in node.Parents.OfType<TrackEntry>().Where(parent => parent.Data.Frame >= targetFrame))
				{
					if(!parents.Contains(parent))
					{
						queue.Enqueue(parent);
						parents.Add(parent);
					}
				}
			}

			double[] tData = new double[parents.Count];
			double[,] data = new double[parents.Count, 3];

			int idx = 0;
			foreach(var parent in parents)
			{
				tData[idx] = parent.Data.T;
				data[idx, 0] = parent.Data.X;
				data[idx, 1] = parent.Data.Y;
				data[idx, 2] = parent.Data.Z;
				++idx;
			}

			// X, Y and Z are each regressed on time; a missing prediction, or one without exactly
			// three values, gives no estimate.
			var regression = LinearRegression.CalculateRegression(tData, data);
			var prediction = regression.Y(t);

			if(prediction == null || prediction.Length != 3)
				return null;

			return new Point3DF(prediction[0], prediction[1], prediction[2]);
		}
	}
}
