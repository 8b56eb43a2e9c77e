using System.Linq;
using calnera.eveviewer.highres;
using Xunit;

namespace Eve.Tests
{
    public class HighResolutionTests
    {
        [Fact]
        public void LargeVolumeOffersGrowingDataSizesEndingWithTheFullDocument()
        {
            // 2048 x 2048 x 512 voxels, two channels: far more than the first memory limit.
            var items = HighResDataSize.GetItems(2048, 2048, 512, 2, 1);

            Assert.True(items.Length > 1);
            var full = items.Last();
            Assert.Equal(1.0, full.Percent);
            Assert.Equal(new[] { 2048, 2048, 512 }, new[] { full.X, full.Y, full.Z });
            Assert.StartsWith("100.0% 2048x2048x512", full.DisplayValue);
            for (int i = 1; i < items.Length; i++)
            {
                Assert.True(items[i].MemoryLimit > items[i - 1].MemoryLimit);
                Assert.True(items[i].X * (long)items[i].Y * items[i].Z >= items[i - 1].X * (long)items[i - 1].Y * items[i - 1].Z);
            }
            Assert.All(items.Take(items.Length - 1), s => Assert.True(s.Percent < 1.0));
        }

        [Fact]
        public void EmptyDocumentOffersOnlyItsFullSize()
        {
            var items = HighResDataSize.GetItems(0, 512, 512, 1, 1);

            var only = Assert.Single(items);
            Assert.Equal(0, only.MemoryLimit);
            Assert.Equal(1.0, only.Percent);
        }
    }
}
