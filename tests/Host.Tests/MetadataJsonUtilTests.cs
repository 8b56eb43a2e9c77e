using System.Collections.Generic;
using System.Drawing;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using imagecore.metadata;
using Xunit;

namespace Host.Tests
{
    [Collection("Jobs on documents")]
    public class MetadataJsonUtilTests : System.IDisposable
    {
        private readonly Document m_document;

        public MetadataJsonUtilTests()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 3, 2, new Rectangle(0, 0, 4, 3));
            m_document = Browser.DocumentHandler.createTemporaryDocument(new StackDescription(scope));
        }

        public void Dispose()
        {
            Browser.DocumentHandler.releaseTemporaryDocument(m_document);
        }

        private class Range
        {
            public int First { get; set; }
            public int Last { get; set; }
        }

        [Fact]
        public void PlaneEntriesAreKeptPerPlaneAndFrameAndReplaced()
        {
            IImage5D image = m_document.ImageContainer.DefaultImage;
            Assert.True(MetadataJsonUtil.writePlaneMetadata(new Range { First = 1, Last = 2 }, "range", m_document, image, 1, 2));
            Assert.True(MetadataJsonUtil.writePlaneMetadata(new Range { First = 3, Last = 4 }, "range", m_document, image, 1, 2));

            // Note the order of the reading call: plane, then frame.
            Assert.Equal(3, MetadataJsonUtil.loadPlaneMetadataFromDocument<Range>(m_document, "range", image, 2, 1).First);
            Assert.Null(MetadataJsonUtil.loadPlaneMetadataFromDocument<Range>(m_document, "range", image, 1, 2));

            Assert.True(MetadataJsonUtil.removePlaneMetadata("range", m_document, image, 1, 2));
            Assert.False(MetadataJsonUtil.removePlaneMetadata("range", m_document, image, 1, 2));
            Assert.Null(MetadataJsonUtil.loadPlaneMetadataFromDocument<Range>(m_document, "range", image, 2, 1));
        }

        [Fact]
        public void ScopeEntryReplacesTheEarlierOneAndKeepsPlaneEntries()
        {
            IImage5D image = m_document.ImageContainer.DefaultImage;
            MetadataJsonUtil.writePlaneMetadata(new Range(), "setup", m_document, image, 0, 0);
            MetadataJsonUtil.writeScopeMetadata(new Range { Last = 1 }, "setup", m_document, image, new List<string> { "TileSorter" });
            MetadataJsonUtil.writeScopeMetadata(new Range { Last = 2 }, "setup", m_document, image, new List<string> { "TileSorter" }, true);

            using (IMetadataStore store = m_document.CreateMetadataStore())
            {
                MetadataEntry[] entries = store.Query(new MetadataQuery { Name = "setup", ScopeId = image.Id, Parts = MetadataEntryParts.All });
                Assert.Equal(2, entries.Length);
                MetadataEntry scopeEntry = System.Array.Find(entries, e => !e.Region.HasPlanes);
                Assert.Equal(2, MetadataJsonUtil.deserialize<Range>(scopeEntry.StringValue).Last);
                Assert.Equal(new[] { "TileSorter" }, scopeEntry.Tags);
            }
        }
    }
}
