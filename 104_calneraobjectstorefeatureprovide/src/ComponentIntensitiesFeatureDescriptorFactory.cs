/*
 * Builds per-channel descriptors for the component intensities feature. Each descriptor's id and
 * display name are derived from the channel index alone, so one channel always maps to one id and
 * one name. CreateDescriptor is the single construction path, used both by the default set and by
 * callers that pass a parsed channel parameter.
 */
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.imagedata;

namespace calnera.objectstore.featureprovider
{
    public class ComponentIntensitiesFeatureDescriptorFactory : ChannelFeatureDescriptorFactory<ComponentIntensitiesFeature>
    {
        public const string ID = "calnera.analysis.features.componentintensities";
        private const string name = "Component Intensities";

        public ComponentIntensitiesFeatureDescriptorFactory() : base(ID, name)
        { }

        public override string Category => "Segments";

        public override string Description
        {
            get { return "Intensities (Min, Max, Mean, etc.) for each component of a specific channel"; }
        }

        public override ICustomFeatureDescriptor<ComponentIntensitiesFeature> CreateDescriptor(string featureId, string name, ChannelFeatureParameter parsedParameter)
        {
            int channel = parsedParameter.Channel;
            // The featureId and name arguments are overwritten here, so any values passed in are
            // ignored and a caller can pass null, as CreateDefaultInstances does.
            featureId = KnownFeatures.GetChannelFeatureId(ID, channel);
            name = GetFeatureName(channel);          

            return new ComponentIntensitiesFeatureDescriptor(featureId, name, channel);
        }

        public override string GetFeatureName(int channel)
        {
            return GetFeatureDescriptorName(channel);
        }

        public override IEnumerable<ICustomFeatureDescriptor<ComponentIntensitiesFeature>> CreateDefaultInstances()
        {
            // Yields descriptors for channels 0 through 14 lazily, one per iteration.
            for (int channel = 0; channel < 15; channel++)
            {
                yield return CreateDescriptor(null, null, new ChannelFeatureParameter() { Channel = channel });
            }
        }

        public static string GetFeatureDescriptorName(int channel)
        {
            // Display names are one-based, so channel 2 gives "Component Intensities #3".
            return $"{name} #{channel + 1}";
        }

        public static (string, string, ChannelFeatureParameter) GenerateFactoryDescriptorInfo(int channelIndex)
        {
            // Returns the same id, name and parameter that CreateDescriptor would derive, after
            // rejecting a negative index.
            ArgumentOutOfRangeException.ThrowIfLessThan(channelIndex, 0);
            return (KnownFeatures.GetChannelFeatureId(ID, channelIndex), GetFeatureDescriptorName(channelIndex), new ChannelFeatureParameter() { Channel = channelIndex });
        }
    }
}
