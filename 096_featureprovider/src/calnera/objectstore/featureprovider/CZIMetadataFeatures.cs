/*
 * Registers three descriptors with a FeatureRegistry: the bounding-box and geometric-box variants
 * of the center-stage feature, and the image metadata feature the center-stage variants read from.
 */
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.metadata;

namespace calnera.objectstore.featureprovider
{
    public static class CZIMetadataFeatures
    {
        public static void RegisterAll(FeatureRegistry featureRegistry)
        {
            featureRegistry.RegisterFeature(CZICenterStageFeatureDescriptor.CreateBoundingBoxPixelBasedFeature());
            featureRegistry.RegisterFeature(CZICenterStageFeatureDescriptor.CreateGeometricBoxPixelBasedFeature());

            featureRegistry.RegisterFeature(new CZIImageMetadataFeatureDescriptor());
        }
    }
}
