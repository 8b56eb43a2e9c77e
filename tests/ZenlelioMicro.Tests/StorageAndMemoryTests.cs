using System.Drawing;
using System.IO;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Storage;

namespace ZenlelioMicro.Tests
{
    public class StorageAndMemoryTests
    {
        // Job: image memory of each kind holds what is written into it.
        [Theory]
        [InlineData(MemoryKind.GlobalMemory)]
        [InlineData(MemoryKind.ArrayMemory)]
        [InlineData(MemoryKind.MemoryMappedFile)]
        public void BinaryDataWritesAndReadsBackAtAnOffset(MemoryKind kind)
        {
            var data = new BinaryData(kind, 64, MemoryCreationModes.Create, null, null);
            try
            {
                var bytes = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
                data.Write(20, bytes, 0, bytes.Length);

                Assert.Equal(bytes, data.GetBytes(20, 8));
                Assert.Equal(0, data.GetBytes(19, 1)[0]);
            }
            finally
            {
                data.SafeDispose();
            }
        }

        // Job: a write at an offset into empty binary data keeps the bytes at that offset.
        [Fact]
        public void BinaryDataWriteAtAnOffsetIntoEmptyStorageReadsBack()
        {
            var data = new BinaryData(MemoryKind.ArrayMemory);
            try
            {
                var bytes = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
                data.Write(20, bytes, 0, bytes.Length);

                Assert.Equal(bytes, data.GetBytes(20, 8));
            }
            finally
            {
                data.SafeDispose();
            }
        }

        [Fact]
        public void CoverageCountsOverlappingTilesOnce()
        {
            var coverage = new CoverageCalculatorRectangle();
            coverage.AddRectangle(new Rectangle(0, 0, 10, 10));
            coverage.AddRectangle(new Rectangle(5, 0, 10, 10));

            var result = coverage.CalcRatioOfAreaCoveredAndIntersectionArea(new Rectangle(0, 0, 20, 10));

            Assert.Equal(150, result.Item2);
            Assert.Equal(0.75, result.Item1, 6);
        }

        [Fact]
        public void FileTypeIsFoundByItsLongestExtension()
        {
            var pool = new FileTypeInfoPool();
            pool.AddInfo(new FileTypeInfo("tif;tiff", "TIFF", typeof(object), FileTypeGroups.Images, FileTypeUsage.Open, typeof(string)));
            pool.AddInfo(new FileTypeInfo("ome.tif;ome.tiff", "OME-TIFF", typeof(object), FileTypeGroups.Images, FileTypeUsage.Open, typeof(int)));

            Assert.Equal(typeof(int), pool.GetInfo("cells.OME.tif").CodecType);
            Assert.Equal(typeof(string), pool.GetInfo("cells.tif").CodecType);
            Assert.Null(pool.GetInfo("cells.czi"));
        }

        [Fact]
        public void FileStorageItemWritesAndReadsItsFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".czi");
            var item = new FileStorageItem(path);
            try
            {
                using (var stream = item.OpenStream(StreamOpenMode.Write))
                {
                    stream.WriteByte(42);
                }

                Assert.True(item.Exists());
                Assert.True(item.HasExtension("czi"));
                Assert.Equal(Path.GetFileNameWithoutExtension(path), item.GetNameWithoutExtension());
                using (var stream = item.OpenStream(StreamOpenMode.Read))
                {
                    Assert.Equal(42, stream.ReadByte());
                }
            }
            finally
            {
                item.Delete();
            }
        }
    }
}
