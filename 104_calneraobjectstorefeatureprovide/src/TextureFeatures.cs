/*
 * Registers the texture and Symmetry 2D descriptor factories with the given feature registry.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
    internal static class TextureFeatures
    {
        public static void RegisterAll(FeatureRegistry featureRegistry)
        {
            featureRegistry.RegisterFeatureDescriptorFactory(new Texture2DFeatureDescriptorFactory());
            featureRegistry.RegisterFeatureDescriptorFactory(new Symmetry2DFeatureDescriptorFactory());
        }
    }
}
