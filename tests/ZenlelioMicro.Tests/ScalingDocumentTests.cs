using System.IO;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Storage;

namespace ZenlelioMicro.Tests
{
    public class ScalingDocumentTests
    {
        // Job: a document saved to its file through the document base and opened again.
        [Fact]
        public void ScalingSavedAsFileOpensWithItsPixelSizes()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Scaling.Extension);
            var file = new FileStorageItem(path);
            try
            {
                var scaling = new Scaling();
                scaling[ImageDimension.X] = DistanceUnitItem.FromMicrometers(0.25);
                scaling[ImageDimension.Y] = DistanceUnitItem.FromMicrometers(0.5);
                scaling.SaveAs(file);

                var loaded = new Scaling();
                loaded.Open(file);

                Assert.Equal(0.25, ((DistanceUnitItem)loaded[ImageDimension.X]).TotalMicrometers, 9);
                Assert.Equal(0.5, loaded.PixelDistanceY.TotalMicrometers, 9);
                Assert.Same(file, loaded.StorageItem);
                Assert.False(loaded.IsModified);
            }
            finally
            {
                file.Delete();
            }
        }

        // A pixel size shown in the unit that fits its size.
        [Theory]
        [InlineData(1.5e-6, "µm")]
        [InlineData(2.5e-3, "mm")]
        [InlineData(80e-9, "nm")]
        public void DistanceIsShownInTheUnitThatFitsItsSize(double meters, string unit)
        {
            Assert.Equal(unit, DistanceUnitItem.FromMeters(meters).FormattedValue.Unit);
        }
    }
}
