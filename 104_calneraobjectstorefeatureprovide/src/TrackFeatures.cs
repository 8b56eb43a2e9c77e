/*
 * Adds the track feature descriptors to a feature registry, so that each track-level measurement,
 * from length and speed to lineage and displacement statistics, becomes available through that
 * registry.
 */
using System.Runtime;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

public static class TrackFeatures
{
    /// <summary>
    /// Registers twelve descriptors, one call each, with a new descriptor instance for every call;
    /// calling this twice hands the registry the same set again.
    /// </summary>
    public static void RegisterAll(FeatureRegistry featureRegistry)
    {
        featureRegistry.RegisterFeature(new TrackLengthFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackDisplacementFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackStraightnessFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackSpeedFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackSegmentCountFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackLineageFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackLineageAdvancedFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackCellCycleFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackMeanSquaredDisplacementFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackSuccessiveMeanSquaredDisplacementFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackSegmentIdsFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackCenterTypeFeatureDescriptor());
    }
}
