/*
 * Registers the multi-marker count descriptor with the given feature registry, its only
 * registration.
 */
namespace calnera.objectstore.featureprovider.marker
{
    public class MultiMarkerFeatures
    {
        public static void RegisterAll(features.FeatureRegistry featureRegistry)
        {
            featureRegistry.RegisterFeature(new MultiMarkerCountFeatureDescriptor());
        }
    }
}
