using System.IO;
using Xunit;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.Codecs;

namespace ZenlelioMicro.Tests
{
    public class CziFileTests
    {
        // Job: write a CZI and read it back. ZisRawFile and ImageSubBlock load PresentationCore,
        // so under Mono the metadata segment of the file is written and read on its own.
        [Fact]
        public void MetadataSegmentReadsBackWhatWasWritten()
        {
            var stream = new MemoryStream();
            new MetadataSegment { Xml = "<ImageDocument><Metadata/></ImageDocument>", Attachments = new byte[] { 1, 2, 3 } }
                .WriteToStream(stream);

            stream.Position = 0;
            var read = new MetadataSegment();
            read.ReadFromStream(stream);

            Assert.Equal("<ImageDocument><Metadata/></ImageDocument>", read.Xml);
            Assert.Equal(new byte[] { 1, 2, 3 }, read.Attachments);
        }

        // A segment whose XML size reaches past the end of the file is refused before reading.
        [Fact]
        public void MetadataSegmentLongerThanTheFileIsRefused()
        {
            var stream = new MemoryStream();
            new MetadataSegment { Xml = "<ImageDocument/>" }.WriteToStream(stream);
            var truncated = new MemoryStream(stream.ToArray(), 0, ZisRawSegment.HeaderSize + MetadataSegment.FixedSize + 4);

            Assert.Throws<InvalidDataException>(() => new MetadataSegment().ReadFromStream(truncated));
        }

        // ZisRawFile (its IZisRawFileSet thumbnail methods) and ImageSubBlock (a BitmapSource field),
        // and with them 064's CziImageContainerFactory and CziPixelWriter2D, reach WPF types Mono
        // cannot load; the directory entry a written sub-block gets is written and read on its own.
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

        // Job: reopen a CZI that is being written. The sub-block directory is read back over the
        // entries it already holds, and each sub-block must be listed once.
        [Fact]
        public void SubBlockDirectoryReadOverItsOwnEntriesListsEachOnce()
        {
            var entry = new SubBlockDirectoryEntryDV();
            entry.Initialize(new SubsetBounds(0, 0, 4, 3), new SubsetBounds(0, 0, 4, 3), PixelType.Gray8, PyramidType.None, 0);
            entry.FilePosition = 4096;
            var directory = new SubBlockDirectorySegment();
            directory.Entries.Add(new SubBlockSegment { DirectoryEntry = entry });
            var stream = new MemoryStream();
            directory.WriteToStream(stream);

            stream.Position = 0;
            directory.ReadFromStream(stream);

            Assert.Single(directory.Entries);
        }
    }
}
