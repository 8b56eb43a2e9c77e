/*
 * Interface that scores two track entries against each other as a double.
 */
using calnera.analysisoperations.tracking.model;

namespace calnera.analysisoperations.tracking.similarity
{
	internal interface ISimilarityMeasure
	{
		double GetSimilarity(TrackEntry left, TrackEntry right);
	}
}
