using calnera.ImageAbstraction;

namespace calnera.analysis.classifier.classifier
{
    /// <summary>
    /// Simple Vigra FeatureMultiChannel view for a specific channel. Used to avoid the need to change channels in the FeatureMultiBufferVigraWrapper.
    /// Vigra Version (CS) of the FeatureMultiChannelVIew.
    /// </summary>
    public class VigraFeatureMultiBufferChannelView
    {
        private FeatureMultiBufferVigraWrapper baseBuffer;
        private int channel;

        public VigraFeatureMultiBufferChannelView(FeatureMultiBufferVigraWrapper baseBuffer, int channel)
        {
            this.baseBuffer = baseBuffer;
            this.channel = channel;
        }

        public int Depth => baseBuffer.Depth;
        public int Width => baseBuffer.Width;
        public int Height => baseBuffer.Height;

        /// <summary>
        /// Every call re-selects this view's channel on the shared base buffer before reading.
        /// </summary>
        public ImageBuffer GetFeatureBuffer(int featureIndex)
        {
            return baseBuffer.GetFeatureBuffer(featureIndex, channel);
        }
    }
}
