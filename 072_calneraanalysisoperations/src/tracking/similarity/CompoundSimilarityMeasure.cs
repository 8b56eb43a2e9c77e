/*
 * Combines several measures into a weighted mean. Each score is capped at 1, and any measure that
 * scores zero or less rejects the pair outright.
 */
using System.Collections.Generic;

using calnera.analysisoperations.tracking.model;
using System;

namespace calnera.analysisoperations.tracking.similarity
{
	internal class CompoundSimilarityMeasure : ISimilarityMeasure
	{
		public Dictionary<ISimilarityMeasure, double> MeasureWeightDictionary { get; set; }

		public double GetSimilarity(TrackEntry left, TrackEntry right)
		{
			double similarity = 0.0;
			double weights = 0.0;
			foreach(var keyValues in MeasureWeightDictionary)
			{
				// Example: scores 0.5 and 2.0 with weights 1 and 3 are capped to 0.5 and 1.0,
				// giving (0.5 + 3) / 4 = 0.875.
				var sim = Math.Min(1.0, keyValues.Key.GetSimilarity(left, right));
				if(sim <= 0.0)
					return 0.0; // Does not match

				similarity += keyValues.Value * sim;
				weights += keyValues.Value;
			}
			// An empty dictionary, or weights that sum to zero or less, gives no match.
			if(weights <= 0.0)
				return 0.0;

			return similarity / weights;
		}
	}
}
