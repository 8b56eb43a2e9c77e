using System;
using System.Collections.Generic;

using vigraInterop;
using calnera.ImageAbstraction;

namespace calnera.analysis.classifier.classifier
{
    using FeatureMultiBuffer = vigraInterop.FeatureMultiBuffer;
    /// <summary>
    /// Vigra c# wrapper implementation for the FeatureMultiBuffer
    /// </summary>
    public class FeatureMultiBufferVigraWrapper : IDisposable
    {
        /// <summary>
        /// Wraps the native multi-buffer and keeps the channel count needed to derive the samples
        /// per channel.
        /// </summary>
        private int featuresPerChannel;
        private int channels;

        private FeatureMultiBuffer vigraFeatureMultiBuffer;

        public FeatureMultiBufferVigraWrapper(int width, int height, int depth, List<int> sampleCounts, int channels, bool ilastikImport)
        {
            this.featuresPerChannel = sampleCounts.Count;
            this.channels = channels;

            vigraFeatureMultiBuffer = new FeatureMultiBuffer(width, height, depth, sampleCounts, channels, ilastikImport);
        }

        public FeatureMultiBuffer VigraFeatureMultiBuffer => vigraFeatureMultiBuffer;

        public int Depth => vigraFeatureMultiBuffer.Planes;
        public int SampleCount => vigraFeatureMultiBuffer.SampleCount;
        public long PixelCount => vigraFeatureMultiBuffer.PixelCount;
        public int Width => vigraFeatureMultiBuffer.Width;
        public int Height => vigraFeatureMultiBuffer.Height;

        /// <summary>
        /// The number of channels
        /// </summary>
        public int Channels => channels;

        /// <summary>
        /// Number of samples per channel
        /// </summary>
        public int SamplesPerChannel => vigraFeatureMultiBuffer.SampleCount / Math.Max(channels, 1);		// Guard against division by 0

        /// <summary>
        /// number of features per channel
        /// </summary>
        public int FeaturesPerChannel => featuresPerChannel;

        /// <summary>
        /// gives back the channel specific feature ImageBuffer
        /// </summary>
        /// <param name="featureIndex">feature index</param>
        /// <param name="channel">channel index</param>
        /// <returns>the corresponding feature Image Buffer</returns>
        public ImageBuffer GetFeatureBuffer(int featureIndex, int channel)
        {
            vigraFeatureMultiBuffer.SetChannelView(channel);
            return vigraFeatureMultiBuffer.GetFeatureBuffer(featureIndex);
        }

        public ImageBuffer GetIlastikFeatureBuffer(int feature, int channel)
        {
            return vigraFeatureMultiBuffer.GetIlastikFeatureBuffer(feature, channel);
        }

        /// <summary>
        /// Disposing the wrapper disposes the wrapped native buffer.
        /// </summary>
        public void Dispose()
        {
            vigraFeatureMultiBuffer?.Dispose();
        }
    }
}
