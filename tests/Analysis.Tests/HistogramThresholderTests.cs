using calnera.ImageAbstraction;
using calnera.processing.data;
using Xunit;

namespace Analysis.Tests
{
    public class HistogramThresholderTests
    {
        [Fact]
        public void YenCountsTheFirstBinInTheLowerClass()
        {
            // 4 bins over 0..3 holding 1, 2, 3 and 4 pixels: Yen's criterion is largest at bin 1
            var histogram = new Histogram { Minimum = 0, Maximum = 3, NumberOfBins = 4, Frequencies = new long[] { 1, 2, 3, 4 } };

            double threshold = HistogramThresholder.ComputeYen(histogram, new NullProgressMonitor());

            Assert.Equal(1, threshold);
        }
    }
}
