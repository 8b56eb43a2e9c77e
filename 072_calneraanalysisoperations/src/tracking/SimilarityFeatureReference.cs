/*
 * Adds a maximum deviation, a relative flag and a weight to a feature value reference; the
 * constructor sets all three, and the base keeps the feature id and value index.
 */
using calnera.objectstore.features;

namespace calnera.analysisoperations.tracking;

public class SimilarityFeatureReference : FeatureValueReference
{
	public double MaxDeviation { get; set; }
	public bool Relative { get; set; }
	public double Weight { get; set; }

	public SimilarityFeatureReference(string featureId, int valueIndex, double maxDeviation, bool relative, double weight)
		: base(featureId, valueIndex)
	{
		MaxDeviation = maxDeviation;
		Relative = relative;
		Weight = weight;
	}
}
