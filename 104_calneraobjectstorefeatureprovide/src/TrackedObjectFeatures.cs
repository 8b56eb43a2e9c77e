/*
 * Registers the tracked-object feature descriptors, covering lineage, cell cycle, displacement,
 * mean squared displacement and speed, with a feature registry in one call.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

public static class TrackedObjectFeatures
{
    /// <summary>
    /// Each call builds fresh descriptor instances, so calling it twice on one registry hands over
    /// a second set with the same IDs; how such duplicates are handled is left to RegisterFeature.
    /// </summary>
    public static void RegisterAll(FeatureRegistry featureRegistry)
    {
        featureRegistry.RegisterFeature(new TrackedLineageFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackedLineageAdvancedFeatureDescriptor());
        // This is the cell-cycle descriptor, whose ID constant and supported object types are
        // defined alongside its feature record.
        featureRegistry.RegisterFeature(new TrackedCellCycleFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackedDisplacementFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackedDisplacementAdvancedFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackedDisplacementBackwardsFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackedDisplacementBackwardsAdvancedFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackedDisplacementForwardsAdvancedFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackedMeanSquaredDisplacementFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackedSuccessiveMeanSquaredDisplacementFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackedSpeedFeatureDescriptor());
        featureRegistry.RegisterFeature(new TrackedSpeedAdvancedFeatureDescriptor());
    }
}
