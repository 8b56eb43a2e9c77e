/*
 * Registers the image metadata descriptor with a feature registry; it is the only descriptor this
 * method registers.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider.metadata
{
    public static class MetadataFeatures
    {
        public static void RegisterAll(FeatureRegistry featureRegistry)
        {
            featureRegistry.RegisterFeature(new ImageMetadataFeatureDescriptor());
        }
    }
}
