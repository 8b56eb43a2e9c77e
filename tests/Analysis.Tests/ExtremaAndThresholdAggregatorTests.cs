using calnera.processing.data;
using Xunit;

namespace Analysis.Tests
{
    public class ExtremaAndThresholdAggregatorTests
    {
        [Fact]
        public void BlocksWithoutThresholdDoNotPullTheMeanThresholdDown()
        {
            var aggregator = new ExtremaAndThresholdAggregator();
            aggregator.Aggregate(new[] { new ExtremaAndThreshold { Minimum = 0, Maximum = 50, Threshold = 10 } }, 100);
            aggregator.Aggregate(new[] { new ExtremaAndThreshold { Minimum = 5, Maximum = 20, Threshold = double.NaN } }, 100);

            var result = Assert.Single(aggregator.GetEvaluation());

            // only the 100 voxels of the first block carry a threshold: (10 * 100) / 100
            Assert.Equal(10, result.Threshold);
        }
    }
}
