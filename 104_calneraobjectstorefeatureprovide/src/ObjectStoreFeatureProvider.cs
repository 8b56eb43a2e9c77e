using Microsoft.Extensions.Logging;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.marker;
using calnera.objectstore.featureprovider.metadata;
using calnera.objectstore.featureprovider.polyline;
using calnera.objectstore.featureprovider.styles;
using calnera.processing;

namespace calnera.objectstore.featureprovider
{
    public class ObjectStoreFeatureProvider : IFeatureProvider
    {
        void IFeatureProvider.RegisterFeatures(FeatureRegistry featureRegistry)
        {
            BasicFeatures.RegisterAll(featureRegistry);
            ChannelFeatures.RegisterAll(featureRegistry);
            MetadataFeatures.RegisterAll(featureRegistry);
            MultiMarkerFeatures.RegisterAll(featureRegistry);
            NeuronFeatures.RegisterAll(featureRegistry);
            NeuronStructureFeatureDescriptor.RegisterVariants(featureRegistry);
            NeuronVolumeFeatureDescriptor.RegisterVariants(featureRegistry);
            PolylineFeatures.RegisterAll(featureRegistry);
            SpineCountFeatureDescriptor.RegisterVariants(featureRegistry);
            SpineGeometricHeadStatisticsFeatureDescriptor.RegisterVariants(featureRegistry);
            SpineHeadStatisticsFeatureDescriptor.RegisterVariants(featureRegistry);
            SpineLengthFeatureDescriptor.RegisterVariants(featureRegistry);
            SpineNeckStatisticsFeatureDescriptor.RegisterVariants(featureRegistry);
            TextureFeatures.RegisterAll(featureRegistry);
            TrackedObjectFeatures.RegisterAll(featureRegistry);
            TrackFeatures.RegisterAll(featureRegistry);
            VolumeFeatures.RegisterAll(featureRegistry);
            // The style descriptors are created directly, not through RegisterAll or
            // RegisterVariants, so there is exactly one instance of each.
            featureRegistry.RegisterFeature(new EffectiveStyleFeatureDescriptor());
            featureRegistry.RegisterFeature(new StoredObjectStyleFeatureDescriptor());
            // The processing registry's logger comes from the feature registry's logger factory,
            // so it is set only when features are registered.
            ProcessingRegistry.Registry().UseLogger(featureRegistry.LoggerFactory.CreateLogger<ProcessingRegistry>());
        }
    }
}
