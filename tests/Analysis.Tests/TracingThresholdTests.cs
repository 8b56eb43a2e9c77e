using calnera.analysis.tracing;
using calnera.ImageAbstraction;
using calnera.processing.data;
using Xunit;

namespace Analysis.Tests
{
    /// <summary>
    /// The neurite tracer's automatic threshold (092 HistogramUtil): Otsu between background and
    /// neurites, recomputed over the lower part, and never below the requested percentile.
    /// </summary>
    public class TracingThresholdTests
    {
        private static Histogram TwoPeaks()
        {
            // 256 bins over 0..255: a large dim background around 20 and a small bright neurite peak around 210
            var frequencies = new long[256];
            for (int i = 10; i <= 30; i++)
                frequencies[i] = 1000;
            for (int i = 200; i <= 220; i++)
                frequencies[i] = 100;
            return new Histogram { Minimum = 0, Maximum = 255, NumberOfBins = 256, Frequencies = frequencies };
        }

        [Fact]
        public void ThresholdLiesBetweenBackgroundAndNeurites()
        {
            double threshold = HistogramUtil.EstimateTreshold(TwoPeaks(), 0.5, new NullProgressMonitor());

            Assert.InRange(threshold, 10, 199);
        }

        [Fact]
        public void ThresholdIsNeverBelowTheRequestedPercentile()
        {
            // 99 % of the voxels lie at or below the bright peak's lower part
            double threshold = HistogramUtil.EstimateTreshold(TwoPeaks(), 0.99, new NullProgressMonitor());

            Assert.True(threshold >= 200, "threshold " + threshold);
        }

        [Fact]
        public void OneBinGivesTheMinimum()
        {
            var histogram = new Histogram { Minimum = 7, Maximum = 7, NumberOfBins = 1, Frequencies = new long[] { 5 } };

            Assert.Equal(7, HistogramUtil.EstimateTreshold(histogram, 0.5, new NullProgressMonitor()));
        }
    }
}
