using System;
using System.Runtime.InteropServices;
using System.Windows;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Utilities;

namespace ZenlelioMicro.Tests
{
    public class ImagingCoreTests
    {
        // Pixel fill of Bgr48 buffers: whole pixels only, channels in blue, green, red order.
        [Fact]
        public void FillBgr48WritesWholePixelsOnly()
        {
            var buffer = new byte[14];
            PixelConverter.Fill(buffer, 0, buffer.Length, PixelType.Bgr48, 0x0302, 0x0201, 0x0100);

            Assert.Equal(new byte[] { 0x00, 0x01, 0x01, 0x02, 0x02, 0x03, 0x00, 0x01, 0x01, 0x02, 0x02, 0x03, 0, 0 }, buffer);
        }

        // Grey display of a complex (FFT) pixel: a value beyond the display range shows white.
        [Fact]
        public void BrightComplexPixelShowsWhite()
        {
            // Each channel has log(1 + magnitude) = 0.1.
            float magnitude = (float)(Math.Exp(0.1) - 1);
            var pixel = new Bgr192ComplexFloatPixel(magnitude, magnitude, magnitude);

            Assert.Equal(255, pixel.ToByte());
        }

        // Fill through the accessor of a Bgr48 image larger than one chunk: every pixel gets the colour.
        [Fact]
        public void AccessorFillOfBgr48ImageColoursEveryPixel()
        {
            var accessor = new Image2d(100, 50, PixelType.Bgr48).CreateAccessor();
            accessor.Fill(0x0302, 0x0201, 0x0100);

            byte[] pixels = accessor.GetPixels();
            for (int i = 0; i < pixels.Length; i += 6)
            {
                Assert.Equal(new byte[] { 0x00, 0x01, 0x01, 0x02, 0x02, 0x03 }, new ArraySegment<byte>(pixels, i, 6));
            }
        }

        // Bitonal fill of a rectangle inside one byte: only its own bits are set.
        [Fact]
        public unsafe void FillBitonalInsideOneByteSetsOnlyTheRectangle()
        {
            byte mask = 0;
            PixelConverter.FillBitonal((IntPtr)(&mask), 8, 1, 1, 3, 0, 2, 1, true);

            Assert.Equal(0x18, mask);
        }

        // Statistics of float pixels: a NaN leaves out only the sample of its own channel.
        [Fact]
        public void NaNInOneChannelKeepsTheOtherChannelsCount()
        {
            var pixels = new float[] { 1, 2, 3, float.NaN, 4, 5 };
            var handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                var stats = Statistics.CalculateFromImageData(handle.AddrOfPinnedObject(), pixels.Length * 4, PixelType.Bgr96Float, StatisticsEvaluationMode.ComponentWise);

                Assert.Equal(1, stats[0].Count);
                Assert.Equal(2, stats[1].Count);
                Assert.Equal(3, stats[1].Mean);
            }
            finally
            {
                handle.Free();
            }
        }

        // Hit test of a turned rectangle: a box beside its slanted edge, inside its bounding box, is missed.
        [Fact]
        public void TurnedRectDoesNotHitABoxBesideItsSlantedEdge()
        {
            var diamond = new RotatedRect(new Rect(0, 0, 2, 2), 45);

            Assert.False(diamond.IntersectsWith(new Rect(2.1, 2.1, 0.2, 0.2)));
            Assert.True(diamond.IntersectsWith(new Rect(1.5, 1.5, 0.2, 0.2)));
        }

        // Job: metadata read and write by path (the accessor on an XML storage root).
        [Fact]
        public void AccessorWritesAndReadsStoragePaths()
        {
            var storage = new XStorage("Metadata");

            Assert.True(ImageMetadataAccessor.SetData(storage, "Information/Image/SizeX", "2"));
            Assert.Equal("2", ImageMetadataAccessor.GetDataRecursively(storage, "Information/Image/SizeX"));
            Assert.Null(storage.FindPath("Information/Image/SizeY"));
        }

        // Job: metadata lookups of the instrument part a channel refers to.
        [Fact]
        public void DetectorOfAChannelIsFoundByItsReference()
        {
            var information = new InformationMetadata();
            var detector = new InstrumentDetectorMetadata { Id = "Detector:1", Name = "Camera" };
            information.Instrument.Detectors.Add(detector);
            var channel = new DimensionChannelMetadata();
            channel.DetectorSettings.DetectorRef = new ObjectReference("Detector:1");
            var unrelated = new DimensionChannelMetadata();
            unrelated.DetectorSettings.DetectorRef = new ObjectReference("Detector:2");

            Assert.Same(detector, MetadataUtility.GetDetector(channel, information));
            Assert.Equal("Camera", MetadataUtility.GetDetectorName(channel, information));
            Assert.Equal(string.Empty, MetadataUtility.GetDetectorName(unrelated, information));
        }
    }
}
