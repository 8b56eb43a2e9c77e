/*
 * Keeps the histogram computed for one timepoint and channel, together with its minimum and
 * maximum, so it can be reused while IsValid reports a match.
 */
using calnera.analysis.core;
using calnera.analysis.tracing.neuronTracer;
namespace calnera.analysis.tracing.neuronTracer
{
    public class HistogramCache
    {
        public HistogramCache(int timepoint, ChannelIdentifierWithComponent channel, processing.data.Histogram histogram)
        {
            Timepoint = timepoint;
            Channel = channel;
            MinIntensity = histogram.Minimum;
            MaxIntensity = histogram.Maximum;
            Histogram = histogram;
        }

        public int Timepoint {  get; }
        public ChannelIdentifierWithComponent Channel { get; }
        public double MinIntensity {  get; }
        public double MaxIntensity {  get; }
        public processing.data.Histogram Histogram {  get; }

        /// <summary>
        /// Returns false for a null cache or when either the timepoint or the channel differs from
        /// the requested one.
        /// </summary>
        public static bool IsValid(HistogramCache cache, int timepoint, ChannelIdentifierWithComponent channel)
        {
            return cache != null && cache.Timepoint == timepoint && cache.Channel == channel;
        }
    }
}
