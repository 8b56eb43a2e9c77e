/*
 * Fills a feature registry with the built-in features in one call. It registers BasicFeatures' set
 * first, then three fixed descriptor instances (id, name and well position), then six descriptor
 * factories, including the one for stored features.
 */
namespace calnera.objectstore.features.impl
{
	class InternalFeatureProvider : IFeatureProvider
	{
		public void RegisterFeatures(FeatureRegistry featureRegistry)
		{
			BasicFeatures.RegisterAll(featureRegistry);
			featureRegistry.RegisterFeature(new IdFeatureDescriptor());
			featureRegistry.RegisterFeature(new NameFeatureDescriptor());
			featureRegistry.RegisterFeature(new WellPositionFeatureDescriptor());

			featureRegistry.RegisterFeatureDescriptorFactory(new ComputeFeatureDescriptorFactory());
			featureRegistry.RegisterFeatureDescriptorFactory(new MathFeatureDescriptorFactory());
			featureRegistry.RegisterFeatureDescriptorFactory(new ObjCountFeatureDescriptorFactory());
			featureRegistry.RegisterFeatureDescriptorFactory(new GroupStatisticsFeatureDescriptorFactory());
			featureRegistry.RegisterFeatureDescriptorFactory(new StoredFeatureDescriptorFactory());
			featureRegistry.RegisterFeatureDescriptorFactory(new PersistentFeatureDescriptorFactory());
		}
	}
}
