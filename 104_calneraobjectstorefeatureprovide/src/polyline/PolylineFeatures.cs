using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider.polyline;

/// <summary>
/// A static class containing methods to manage polyline based features.
/// </summary>
public static class PolylineFeatures
{
    /// <summary>
    /// Registers all polyline based features.
    /// </summary>
    /// <param name="featureRegistry"> The feature registry to use.</param>
    public static void RegisterAll(FeatureRegistry featureRegistry)
    {
        // Each polyline feature descriptor must be registered here to be available; every id from
        // FeatureIds has one entry.
        featureRegistry.RegisterFeature(new PolylineLengthFeatureDescriptor());
        featureRegistry.RegisterFeature(new PolylinePointCountFeatureDescriptor());
        featureRegistry.RegisterFeature(new PolylineDisplacementFeatureDescriptor());
        featureRegistry.RegisterFeature(new PolylineSectionLengthsFeatureDescriptor());
        featureRegistry.RegisterFeature(new PolylineAnglesFeatureDescriptor());
    }
}
