using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using BitMiracle.LibTiff.Classic;
using calnera.MediaHandler;
using Xunit;

namespace ImportExport.Tests
{
    /// <summary>The reading step of an import: the media-handler registry finds a reader for the file and reads its pixels.</summary>
    public class MediaReaderTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "import-" + Guid.NewGuid().ToString("N"));
        private readonly MediaHandlerRegistry m_registry = new MediaHandlerRegistry(null, null);

        public MediaReaderTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            m_registry.Dispose();
            Directory.Delete(m_folder, true);
        }

        /// <summary>A 3 x 2, 16 bit TIFF of two pages (planes): page p holds 100 p + index.</summary>
        private string WriteTiff()
        {
            string file = Path.Combine(m_folder, "stack.tif");
            using (Tiff tiff = Tiff.Open(file, "w"))
            {
                for (short page = 0; page < 2; page++)
                {
                    tiff.SetField(TiffTag.IMAGEWIDTH, 3);
                    tiff.SetField(TiffTag.IMAGELENGTH, 2);
                    tiff.SetField(TiffTag.BITSPERSAMPLE, 16);
                    tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                    tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    for (int y = 0; y < 2; y++)
                    {
                        var row = new byte[6];
                        for (int x = 0; x < 3; x++)
                            BitConverter.GetBytes((ushort)(100 * page + y * 3 + x)).CopyTo(row, x * 2);
                        tiff.WriteScanline(row, y);
                    }
                    tiff.WriteDirectory();
                }
            }
            return file;
        }

        private static ushort[] Read16(IImageReader reader, int plane, Rectangle region)
        {
            using (var buffer = calnera.MediaHandler.ImageBuffer.CreateNative(calnera.MediaHandler.PixelType.Keep))
            {
                reader.ReadRegion(new ImageReaderRequest { channels = new[] { 0 }, plane = plane, region = region }, buffer);
                Assert.Equal(calnera.MediaHandler.PixelType.UInt16, buffer.PixelType);
                var values = new ushort[region.Width * region.Height];
                for (int i = 0; i < values.Length; i++)
                    values[i] = (ushort)System.Runtime.InteropServices.Marshal.ReadInt16(buffer.DataPtr, i * 2);
                return values;
            }
        }

        [Fact]
        public void TiffReader_GivesThePagesAsPlanes()
        {
            string file = WriteTiff();
            IMediaReaderFactory factory = m_registry.GetMediaReaderFactory(file);
            IImageReader reader = factory.Open(file);
            try
            {
                ImportScopeInfo info = reader.GetScopeInfo(0);
                Assert.Equal(new[] { 3, 2, 1, 2, 1 }, new[] { info.width, info.height, info.channels, info.planes, info.frames });
                Assert.Equal(calnera.MediaHandler.PixelType.UInt16, info.pixelType);
                Assert.Equal(new ushort[] { 104, 105 }, Read16(reader, 1, new Rectangle(1, 1, 2, 1)));
            }
            finally
            {
                factory.Close(reader);
            }
        }

        [Fact]
        public void PngReader_GivesRedGreenBlueChannels()
        {
            string file = Path.Combine(m_folder, "rgb.png");
            using (var bitmap = new Bitmap(2, 2, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                bitmap.SetPixel(1, 0, Color.FromArgb(200, 10, 30));
                bitmap.Save(file, ImageFormat.Png);
            }
            IMediaReaderFactory factory = m_registry.GetMediaReaderFactory(file);
            IImageReader reader = factory.Open(file);
            try
            {
                ImportScopeInfo info = reader.GetScopeInfo(0);
                Assert.Equal(3, info.channels);
                Assert.Equal(calnera.MediaHandler.PixelType.UInt8, info.pixelType);
                Assert.Equal("Green", reader.GetChannelInfo(new ImageReaderRequest { channels = new[] { 1 } }).ChannelName);
                using (var buffer = calnera.MediaHandler.ImageBuffer.CreateNative(calnera.MediaHandler.PixelType.Keep))
                {
                    reader.ReadRegion(new ImageReaderRequest { channels = new[] { 0, 2 }, region = new Rectangle(1, 0, 1, 1) }, buffer);
                    Assert.Equal(2, buffer.SizeC);
                    Assert.Equal(200, System.Runtime.InteropServices.Marshal.ReadByte(buffer.DataPtr, 0));
                    Assert.Equal(30, System.Runtime.InteropServices.Marshal.ReadByte(buffer.DataPtr, 1));
                }
            }
            finally
            {
                factory.Close(reader);
            }
        }

        [Fact]
        public void Buffer_ShapedByResetHoldsEveryChannelAndItsViewsOneEach()
        {
            using (var buffer = new ImageBuffer())
            {
                buffer.Reset(PixelType.UInt16, 3, 2, 2);
                buffer.Allocate();

                Assert.Equal(24, buffer.BufferSize);
                Assert.Equal(12, buffer.CreateChannelView(1).BufferSize);
            }
        }

        [Fact]
        public void Registry_RefusesAFormatNoReaderSupports()
        {
            string file = Path.Combine(m_folder, "notes.xyz");
            File.WriteAllText(file, "not an image");

            Assert.False(m_registry.HasReader(file));
            Assert.Null(m_registry.GetMediaReaderFactory(file));
        }

        [Fact]
        public void Reader_RefusesARegionOutsideTheImage()
        {
            string file = WriteTiff();
            IMediaReaderFactory factory = m_registry.GetMediaReaderFactory(file);
            IImageReader reader = factory.Open(file);
            try
            {
                Assert.Throws<ArgumentException>(() => Read16(reader, 0, new Rectangle(2, 0, 2, 1)));
            }
            finally
            {
                factory.Close(reader);
            }
        }
    }
}
