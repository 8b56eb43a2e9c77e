/*
 * Extends track node data with one double per configured feature, read by index during feature
 * comparison.
 */
using calnera.objectstore.featureprovider.graph;

namespace calnera.analysisoperations.tracking.model
{
	internal class FeatureTrackNodeData : TrackNodeData
	{
		public double[] FeatureValues { get; set; }
	}
}
