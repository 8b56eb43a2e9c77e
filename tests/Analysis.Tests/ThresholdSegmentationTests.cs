using System.Linq;
using System.Threading;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;
using Xunit;

namespace Analysis.Tests
{
    public class ThresholdSegmentationTests
    {
        // Two bright blobs that touch only at a corner: face connectivity keeps them apart,
        // full connectivity joins them.
        [Theory]
        [InlineData(ConnectivityType.Face, 2)]
        [InlineData(ConnectivityType.Full, 1)]
        public void ThresholdSegmenterLabelsTheConnectedVoxelsInRange(ConnectivityType connectivity, long expected)
        {
            var bounds = new BlockBounds { X1 = 0, X2 = 3, Y1 = 0, Y2 = 3, Z1 = 0, Z2 = 0, PixelSizeX = 1, PixelSizeY = 1, PixelSizeZ = 1 };
            var input = new ProcessingBlock
            {
                Type = PixelType.UInt8,
                Bounds = bounds,
                Buffer = new byte[] { 200, 200, 0, 0,
                                      200, 200, 0, 0,
                                      0, 0, 180, 255,
                                      0, 0, 0, 50 },
            };
            var output = new LabelProcessingBlock { Bounds = bounds, Buffer = new uint[16] };
            var settings = new ThresholdSegmentationSettings { MinimumThreshold = 100, MaximumThreshold = 255, Connectivity = connectivity };

            ProcessingExecutor.ProcessImageToLabel(ImageSegmentationIdentifiers.ThresholdSegmentationFilterID,
                new IProcessingSettings[] { settings }, input, output, out long count, new ProgressMonitor(CancellationToken.None));

            Assert.Equal(expected, count);
            Assert.Equal(0u, output.Buffer[15]); // 50 lies below the threshold
            Assert.Equal(expected, output.Buffer.Where(l => l != 0).Distinct().Count());
        }
    }
}
