using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
    public class ObjectStoreCZIFeatureProvider : IFeatureProvider
    {
        /// <summary>
        /// An explicit interface implementation, so it can only be called through an
        /// IFeatureProvider reference. It hands registration over to CZIMetadataFeatures.
        /// </summary>
        void IFeatureProvider.RegisterFeatures(FeatureRegistry featureRegistry)
        {
            CZIMetadataFeatures.RegisterAll(featureRegistry);
        }
    }
}
