/*
 * Returns an already registered custom descriptor that matches a requested one after its
 * parameters are mapped, and otherwise creates a new descriptor from the mapped parameters, so
 * identical requests reuse one registered feature.
 */
using System;
using System.Linq;

namespace calnera.objectstore.features
{
  public static class FeatureRegistryExtensions
  {
    public static IFeatureDescriptor<IFeature> GetOrCreateFeatureDescriptor(this IFeatureRegistry registry, ICustomFeatureDescriptor<IFeature> feature, CustomFeatureMapping mapping)
    {
      var descriptorFactory = registry.GetFeatureDescriptorFactory(feature.FactoryID);

      var apliedParameters = feature.Parameter.ApplyMapping(mapping);
      var jsonParameter = apliedParameters.ToJSON();

      // A match needs the same factory ID and exactly equal JSON strings, so parameters that mean
      // the same but serialize differently count as different.
      var featureDescriptor = registry.Features.OfType<ICustomFeatureDescriptor<IFeature>>().FirstOrDefault(feat => feat.FactoryID == feature.FactoryID && feat.SerializeParameter() == jsonParameter);
      if (featureDescriptor is not null)
      {
        return featureDescriptor;
      }
      
      // new instance
      return descriptorFactory.CreateFromObject(Guid.NewGuid().ToString(), feature.Name, apliedParameters);
    }
  }
}
