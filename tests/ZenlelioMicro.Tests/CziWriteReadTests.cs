using Xunit;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.Codecs;

namespace ZenlelioMicro.Tests
{
    public class CziWriteReadTests
    {
        // Job: write a CZI and read it back. ZisRawFile, ImageSubBlock and so 064's
        // CziImageContainerFactory/CziPixelWriter2D reach WPF types (BitmapSource), which Mono
        // cannot load; the sub-block directory entry a written sub-block gets is written and read here.
        [Fact]
        public void SubBlockDirectoryEntryReadsBackWhatWasWritten()
        {
            var bounds = new SubsetBounds(10, 20, 4, 3);
            bounds.StartC = 1;
            bounds.SizeC = 1;
            var written = new SubBlockDirectoryEntryDV();
            written.Initialize(bounds, bounds, PixelType.Gray16, PyramidType.None, 0);
            written.Compression = ZisRawCompression.Zstd1;
            written.FilePosition = 4096;

            var read = SubBlockDirectoryEntryBase.Create(written.ToByteArray(), 0);

            Assert.IsType<SubBlockDirectoryEntryDV>(read);
            Assert.Equal(ZisRawCompression.Zstd1, read.Compression);
            Assert.Equal(4096, read.FilePosition);
            var back = read.GetBounds();
            Assert.Equal((10, 20, 4, 3, 1, 1), (back.StartX, back.StartY, back.SizeX, back.SizeY, back.StartC, back.SizeC));
        }
    }
}
