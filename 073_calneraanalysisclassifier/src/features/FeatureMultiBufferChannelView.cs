/*
 * Exposes one channel of a FeatureMultiBuffer as a feature set of its own. Dimensions pass
 * straight through, and feature i maps to i + channel × FeaturesPerChannel; for example, channel 2
 * with 5 features per channel reads buffer 12.
 */
namespace calnera.analysis.classifier.features;

using calnera.ImageAbstraction;
using calnera.ipl;

public class FeatureMultiBufferChannelView
{
    private readonly FeatureMultiBuffer baseBuffer;
    private readonly int channel;

    public FeatureMultiBufferChannelView(FeatureMultiBuffer baseBuffer, int channel)
    {
        this.baseBuffer = baseBuffer;
        this.channel = channel;
    }

    public int Depth => baseBuffer.Depth;

    public int Width => baseBuffer.Width;

    public int Height => baseBuffer.Height;

    public ImageBuffer GetFeatureBuffer(int featureIndex)
    {
        return baseBuffer.GetFeatureBuffer(featureIndex + channel * baseBuffer.FeaturesPerChannel);
    }
}
