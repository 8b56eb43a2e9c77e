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
#if false // left out: the component intensities descriptor names object types the code hides (see the project's left-out list)
            ChannelFeatures.RegisterAll(featureRegistry);
#endif
            MetadataFeatures.RegisterAll(featureRegistry);
            MultiMarkerFeatures.RegisterAll(featureRegistry);
#if false // left out: the neuron descriptors need stored type values known nowhere in the tree
            NeuronFeatures.RegisterAll(featureRegistry);
            NeuronStructureFeatureDescriptor.RegisterVariants(featureRegistry);
            NeuronVolumeFeatureDescriptor.RegisterVariants(featureRegistry);
#endif
            PolylineFeatures.RegisterAll(featureRegistry);
#if false // left out: the spine descriptors need stored type values known nowhere in the tree
            SpineCountFeatureDescriptor.RegisterVariants(featureRegistry);
            SpineGeometricHeadStatisticsFeatureDescriptor.RegisterVariants(featureRegistry);
            SpineHeadStatisticsFeatureDescriptor.RegisterVariants(featureRegistry);
            SpineLengthFeatureDescriptor.RegisterVariants(featureRegistry);
            SpineNeckStatisticsFeatureDescriptor.RegisterVariants(featureRegistry);
#endif
            TextureFeatures.RegisterAll(featureRegistry);
            TrackedObjectFeatures.RegisterAll(featureRegistry);
            TrackFeatures.RegisterAll(featureRegistry);
#if false // left out: several volume and shape descriptors name object types the code hides
            VolumeFeatures.RegisterAll(featureRegistry);
#endif
#if false // left out: the style descriptors need a stored value type known nowhere in the tree
            // The style descriptors are created directly, not through RegisterAll or
            // RegisterVariants, so there is exactly one instance of each.
            featureRegistry.RegisterFeature(new EffectiveStyleFeatureDescriptor());
            featureRegistry.RegisterFeature(new StoredObjectStyleFeatureDescriptor());
#endif
            // The processing registry's logger comes from the feature registry's logger factory,
            // so it is set only when features are registered.
            ProcessingRegistry.Registry().UseLogger(featureRegistry.LoggerFactory.CreateLogger<ProcessingRegistry>());
        }
    }
}
