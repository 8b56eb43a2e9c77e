using calnera.objectstore.features;
using calnera.objectstore.featureprovider.imagedata;

namespace calnera.objectstore.featureprovider
{
    public class IntensitiesFeatureDescriptorFactory : ChannelFeatureDescriptorFactory<IntensitiesFeature>
    {
        public const string ID = "calnera.analysis.features.intensities";

        public IntensitiesFeatureDescriptorFactory() : base(ID, "Intensities")
        { }

        public override string Category => "Segments";

        public override string Description
        {
            get { return "Intensities (Min, Max, Mean, etc.) for a specific channel"; }
        }

        public override ICustomFeatureDescriptor<IntensitiesFeature> CreateDescriptor(string featureId, string name, ChannelFeatureParameter parsedParameter)
        {
            int channel = parsedParameter.Channel;
            // The incoming id and name are replaced, so ids stay stable per channel.
            featureId = KnownFeatures.GetChannelFeatureId(ID, channel);
            name = GetFeatureName(channel);
            return new IntensitiesFeatureDescriptor(featureId, name, channel);
        }

        public override string GetFeatureName(int channel)
        {
            return GetFeatureDescriptorName(channel);
        }

        public override IEnumerable<ICustomFeatureDescriptor<IntensitiesFeature>> CreateDefaultInstances()
        {
            // Fifteen default channel descriptors, 0 to 14, are created; scope checks later hide
            // channels the image lacks.
            for (int channel = 0; channel < 15; channel++)
            {
                yield return CreateDescriptor(null, null, new ChannelFeatureParameter() { Channel = channel });
            }
        }

        public static string GetFeatureDescriptorName(int channel)
        {
            // One-based display: channel 0 is shown as "Intensities #1".
            return $"Intensities #{ channel + 1}";
        }

        public static (string, string, ChannelFeatureParameter) GenerateFactoryDescriptorInfo(int channelIndex)
        {
            // Only negative indices are rejected; there is no upper limit here.
            ArgumentOutOfRangeException.ThrowIfLessThan(channelIndex, 0);
            return (KnownFeatures.GetChannelFeatureId(ID, channelIndex), GetFeatureDescriptorName(channelIndex), new ChannelFeatureParameter() { Channel = channelIndex });
        }
    }
}
