/*
 * Declares the settings a tracing operation exposes, how defaults and histograms are handed to it,
 * and the fixed upper limits for diameter and tubularity values.
 */
using calnera.analysis.core;

namespace calnera.analysis.tracing.neuronTracer
{
    public interface ITracingOperation
    {
        InputPort ChannelPort { get; }

        string ObjectNamePattern { get; set; }
        InputId Channel { get; set; }
        TracingMethods TracingMethod { get; set; }
        double LowerDiameter { get; set; }
        double UpperDiameter { get; set; }
        double TubularitySensitivity { get; set; }
        double TubularityThreshold { get; set; }
        double CorrelationThreshold { get; set; }
        double LowerThreshold { get; set; }
        double MaxSimplificationError { get; set; }
        int SmoothingIterations { get; set; }
        double MinLength { get; set; }
        void UpdateDefaultSettings(TracingSettings settings);
        void CacheHistogram(calnera.processing.data.Histogram histogram, calnera.analysis.core.ChannelIdentifierWithComponent channel, int timepoint);
    }

    /// <summary>
    /// The limits of the tracing operations (static members of ITracingOperation, which an
    /// interface can't hold on .NET Framework).
    /// </summary>
    public static class TracingOperationLimits
    {

        /// <summary>
        /// Upper bound for the diameter values, a constant 256.
        /// </summary>
        public static int MaxDiameter => 256;

        /// <summary>
        /// Returns the largest tubularity for a pixel type, taken from the integer range for UInt8,
        /// Int16 and Int32; unlisted types fall back to the 8-bit maximum of 255.
        /// </summary>
        public static double GetMaxTubularity(ImageAbstraction.PixelType pt)
        {
            switch (pt)
            {
                case ImageAbstraction.PixelType.UInt8: return byte.MaxValue;
                // Adding 0.5 turns the sum into a double just above the integer maximum, e.g.
                // 32767.5 for Int16 and 2147483647.5 for Int32.
                case ImageAbstraction.PixelType.Int16: return short.MaxValue + 0.5;
                case ImageAbstraction.PixelType.Int32: return int.MaxValue + 0.5;
                case ImageAbstraction.PixelType.Float: return 7.922816251426434e+28;
                default: return byte.MaxValue;
            }
        }
    }
}
