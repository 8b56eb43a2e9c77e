using Colocalization.data;
using Xunit;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// Colocalisation coefficients (Pearson, Manders) of two channels of a test-made image, through
    /// the scattergram statistics of the Colocalization plug-in.
    /// </summary>
    public class ColocalizationTests
    {
        private const int Width = 64;
        private const int Height = 64;

        // The scattergram (2D histogram) of the two channels, as the colocalisation filter fills it:
        // one count per pixel at [channel 1 value, channel 2 value].
        private static long[,] Scattergram(byte[] ch1, byte[] ch2)
        {
            var data = new long[256, 256];
            for (int i = 0; i < ch1.Length; i++)
            {
                ++data[ch1[i], ch2[i]];
            }
            return data;
        }

        private static byte[] Channel(System.Func<int, int, int> value)
        {
            var data = new byte[Width * Height];
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    data[y * Width + x] = (byte)value(x, y);
                }
            }
            return data;
        }

        private static void Calculate(byte[] ch1, byte[] ch2, int thresholdX, int thresholdY, out ColocStatistics total, out ColocStatistics colocalized)
        {
            total = default;
            colocalized = default;
            ColocStatistics.Calculate(Scattergram(ch1, ch2), thresholdX, thresholdY, ColocSelection.CreateDefault(), ref total, ref colocalized);
        }

        [Fact]
        public void SameStructureInBothChannelsIsFullyColocalised()
        {
            // Channel 2 is channel 1 at half brightness: perfectly correlated.
            var ch1 = Channel((x, y) => 2 * x + y);
            var ch2 = Channel((x, y) => (2 * x + y) / 2);

            Calculate(ch1, ch2, 0, 0, out var total, out _);

            Assert.Equal(Width * Height, total.count);
            Assert.InRange(total.pearson, 0.99f, 1.0f);
            // Every pixel with channel 1 light has channel 2 light too (except the one dark corner).
            Assert.InRange(total.m1, 0.99f, 1.0f);
            Assert.InRange(total.m2, 0.99f, 1.0f);
        }

        [Fact]
        public void OppositeStructuresGiveNegativePearsonAndThresholdsDecideManders()
        {
            // Channel 2 is bright where channel 1 is dark.
            var ch1 = Channel((x, y) => 4 * x);
            var ch2 = Channel((x, y) => 252 - 4 * x);

            Calculate(ch1, ch2, 0, 0, out var total, out _);
            Assert.InRange(total.pearson, -1.0f, -0.99f);

            // With both thresholds at 127, the bright half of one channel meets the dark half of
            // the other: no intensity above a threshold is colocalised.
            Calculate(ch1, ch2, 127, 127, out total, out _);
            Assert.Equal(0f, total.m1);
            Assert.Equal(0f, total.m2);
            Assert.Equal(0, total.countXY);
            // Each pixel has exactly one channel above its threshold.
            Assert.Equal(total.count, total.countX + total.countY);
        }

        [Fact]
        public void SelectionRestrictsTheColocalisedStatistics()
        {
            // Half of the pixels lie inside the default selection (both values 64..254), the other
            // half below it in both channels.
            var ch1 = Channel((x, y) => x < Width / 2 ? 10 : 200);
            var ch2 = Channel((x, y) => x < Width / 2 ? 20 : 180);

            Calculate(ch1, ch2, 0, 0, out var total, out var colocalized);

            Assert.Equal(Width * Height, total.count);
            Assert.Equal(Width * Height / 2, colocalized.count);
            Assert.Equal(200.0, colocalized.avgX, 3);
            Assert.Equal(180.0, colocalized.avgY, 3);
        }

        [Fact]
        public void PearsonUsesTheThresholdedIntensities()
        {
            // With the channel 1 threshold at 150 the dim half of channel 1 counts as 0, so the
            // thresholded channel 1 (0 / 200) rises exactly with channel 2 (20 / 180).
            var ch1 = Channel((x, y) => x < Width / 2 ? 100 : 200);
            var ch2 = Channel((x, y) => x < Width / 2 ? 20 : 180);

            Calculate(ch1, ch2, 150, 0, out var total, out _);

            Assert.InRange(total.pearson, 0.99f, 1.0f);
        }
    }
}
