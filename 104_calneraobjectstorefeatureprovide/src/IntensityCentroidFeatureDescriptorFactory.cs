/*
 * A factory that builds intensity centre-of-mass descriptors, one per image channel. It derives
 * each descriptor's ID and display name from the channel number, and it offers descriptors for
 * channels 0 to 14 by default.
 */
using System.Collections.Generic;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
  public class IntensityCentroidFeatureDescriptorFactory : ChannelFeatureDescriptorFactory<CenterFeature>
  {
    public const string ID = "calnera.analysis.features.center-of-mass";

    public IntensityCentroidFeatureDescriptorFactory() : base(ID, "Center of Mass (Intensity)")
    {
    }

    public override string Category { get { return "Segments"; } }

    public override string Description { get { return "Intensity based centroid for a specific channel"; } }

    /// <summary>
    /// The featureId and name passed in are replaced with values derived from the channel, so null
    /// is an acceptable argument, as CreateDefaultInstances shows.
    /// </summary>
    public override ICustomFeatureDescriptor<CenterFeature> CreateDescriptor(string featureId, string name, ChannelFeatureParameter parsedParameter)
    {
      int channel = parsedParameter.Channel;
      featureId = KnownFeatures.GetChannelFeatureId(ID, channel);
      name = GetFeatureName(channel);
      return new IntensityCentroidFeatureDescriptor(featureId, name, channel);
    }

    /// <summary>
    /// Channel numbers start at 0, but the names start at 1, so channel 0 is named "Center of Mass
    /// (Intensities) #1".
    /// </summary>
    public override string GetFeatureName(int channel)
    {
      return string.Format("Center of Mass (Intensities) #{0}", channel + 1);
    }

    /// <summary>
    /// The descriptors are yielded lazily, one for each of the 15 channels 0 to 14.
    /// </summary>
    public override IEnumerable<ICustomFeatureDescriptor<CenterFeature>> CreateDefaultInstances()
    {
      for (int i = 0; i < 15; i++)
      {
        yield return CreateDescriptor(null, null, new ChannelFeatureParameter { Channel = i });
      }
    }
  }
}
