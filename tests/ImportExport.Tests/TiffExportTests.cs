using System;
using System.Drawing;
using System.IO;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.ImageExport;
using Xunit;

namespace ImportExport.Tests
{
    public class TiffExportTests : IDisposable
    {
        private readonly string m_source = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_target = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N") + ".ome.tif");
        private Document m_document;

        private static readonly ushort[][] Channels = { new ushort[] { 1, 2, 3, 4, 5, 6 }, new ushort[] { 600, 500, 400, 300, 200, 65535 } };

        public TiffExportTests()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 2, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 3, 2));
            m_document = Browser.DocumentHandler.createDocument(m_source, new StackDescription(scope));
            IPixelWriter2D writer = m_document.ImageContainer.DefaultImage.GetWriter2D();
            for (int c = 0; c < 2; c++)
                Assert.True(writer.WriteArray(new Rectangle(0, 0, 3, 2), Channels[c], 0, 0, 0, c));
        }

        public void Dispose()
        {
            Browser.DocumentHandler.closeDocument(m_document);
            File.Delete(m_source);
            File.Delete(m_target);
        }

        [Fact]
        public void OmeTiffTarget_WritesEachChannelAsAPage_WithTheOmeDescription()
        {
            IImage5D image = m_document.ImageContainer.DefaultImage;
            var bounds = new Rectangle(0, 0, 3, 2);
            using (var target = new OmeTiffExportTarget { FileName = m_target, ChannelNames = new[] { "DAPI", "GFP" } })
            {
                target.Setup(image, null, new TargetDescription
                {
                    Name = "scope1", Bounds = bounds, StartZ = 0, StartT = 0, SizeZ = 1, SizeT = 1, SizeC = 2,
                    PixelType = ExportPixelType.UInt16, PixelSize = new PixelSize(0.5, 0.5, 1), ChannelSettings = new ChannelSettings[0],
                }, null);
                IPixelReader2D reader = image.Get2D();
                for (int c = 0; c < 2; c++)
                {
                    var buffer = new ushort[6];
                    Assert.True(reader.ReadArray(bounds, bounds, buffer, 0, 0, c));
                    target.WriteChannelData(buffer, 0, 0, c, bounds);
                }
            }

            using (Tiff tiff = Tiff.Open(m_target, "r"))
            {
                Assert.Equal(2, tiff.NumberOfDirectories());
                string description = tiff.GetField(TiffTag.IMAGEDESCRIPTION)[0].ToString();
                Assert.Contains("SizeC=\"2\"", description);
                Assert.Contains("Name=\"GFP\"", description);
                Assert.Contains("PhysicalSizeX=\"0.5\"", description);
                for (short page = 0; page < 2; page++)
                {
                    tiff.SetDirectory(page);
                    Assert.Equal(3, tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt());
                    Assert.Equal(16, tiff.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt());
                    var read = new ushort[6];
                    var row = new byte[6];
                    for (int y = 0; y < 2; y++)
                    {
                        tiff.ReadScanline(row, y);
                        Buffer.BlockCopy(row, 0, read, y * 6, 6);
                    }
                    Assert.Equal(Channels[page], read);
                }
            }
        }

        private ExportSettings Settings(FileFormat format, string target)
        {
            return new ExportSettings
            {
                FileFormat = format,
                TargetFileName = target,
                Document = m_document,
                ImageId = m_document.ImageContainer.DefaultImage.Id,
                SourceRegion = new calnera.ImageExport.Region { X1 = 0, X2 = 2, Y1 = 0, Y2 = 1, Z1 = 0, Z2 = 0, T1 = 0, T2 = 0 },
            };
        }

        [Fact]
        public void ExportJob_WritesTheImageAsOmeTiff()
        {
            var job = new ExportJob(Settings(FileFormat.OME_TIFF, m_target));

            Assert.Equal(calnera.browser.jobs.JobResult.Success, calnera.browser.jobs.JobRunner.RunSafe(job));

            using (Tiff tiff = Tiff.Open(m_target, "r"))
            {
                Assert.Equal(2, tiff.NumberOfDirectories());
                Assert.Contains("SizeC=\"2\"", tiff.GetField(TiffTag.IMAGEDESCRIPTION)[0].ToString());
                tiff.SetDirectory(1);
                var row = new byte[6];
                tiff.ReadScanline(row, 1);
                Assert.Equal(65535, BitConverter.ToUInt16(row, 4));
            }
        }

        [Fact]
        public void ExportJob_WithoutTargetFileName_FailsBeforeWriting()
        {
            var job = new ExportJob(Settings(FileFormat.TIFF, null)) { ErrorHandler = new NullErrorHandler() };

            Assert.Equal(calnera.browser.jobs.JobResult.Failure, calnera.browser.jobs.JobRunner.RunSafe(job));
        }

        [Fact]
        public void ExportJob_OfAnUnknownImage_Fails()
        {
            ExportSettings settings = Settings(FileFormat.OME_TIFF, m_target);
            settings.ImageId = "no such image";

            Assert.Equal(calnera.browser.jobs.JobResult.Failure, calnera.browser.jobs.JobRunner.RunSafe(new ExportJob(settings) { ErrorHandler = new NullErrorHandler() }));
            Assert.False(File.Exists(m_target));
        }

        [Fact]
        public void OmeTiffTarget_RefusesEmptyTargetBounds()
        {
            using (var target = new OmeTiffExportTarget { FileName = m_target })
            {
                Assert.Throws<ArgumentException>(() => target.Setup(m_document.ImageContainer.DefaultImage, null, new TargetDescription
                {
                    Name = "scope1", Bounds = Rectangle.Empty, StartZ = 0, StartT = 0, SizeZ = 1, SizeT = 1, SizeC = 2,
                    PixelType = ExportPixelType.UInt16, PixelSize = new PixelSize(1, 1), ChannelSettings = new ChannelSettings[0],
                }, null));
            }
            Assert.False(File.Exists(m_target));
        }
    }
}
