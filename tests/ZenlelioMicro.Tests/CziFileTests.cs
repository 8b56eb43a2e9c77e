using System.IO;
using Xunit;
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
    }
}
