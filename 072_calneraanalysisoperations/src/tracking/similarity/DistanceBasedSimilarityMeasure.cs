/*
 * Base for measures that take a per-frame distance limit and multiply it by the frame gap between
 * the two entries.
 */
using calnera.analysisoperations.tracking.model;
using calnera.analysis.core;

namespace calnera.analysisoperations.tracking.similarity
{
	internal abstract class DistanceBasedSimilarityMeasure : ISimilarityMeasure
	{
		public double MaximumDistance { get; set; }

		public abstract double GetSimilarity(TrackEntry left, TrackEntry right);
	}
}
