/*
 * Registers the three channel-based feature descriptor factories with the given registry, so that
 * their features become available through it.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
  public static class ChannelFeatures
  {
    public static void RegisterAll(FeatureRegistry featureRegistry)
    {
      featureRegistry.RegisterFeatureDescriptorFactory(new IntensitiesFeatureDescriptorFactory());
      featureRegistry.RegisterFeatureDescriptorFactory(new IntensityCentroidFeatureDescriptorFactory());
      featureRegistry.RegisterFeatureDescriptorFactory(new ComponentIntensitiesFeatureDescriptorFactory());
    }
  }
}
