using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.featureprovider;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>The intensity centroid of a segment (104): its pixels weighted by their grey values in the document's image.</summary>
    [Collection("Documents")]
    public class IntensityCentroidTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "centroid-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly Document m_document;

        public IntensityCentroidTests()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 8, 4));
            m_document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
        }

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
        }

        private long Segment(int x1, int y1, int x2, int y2)
        {
            var create = new CreateSegmentCommand(m_document, new List<Geometry> { new RegionMaskGeometry(RegionMask.Full(new Bounds2D(x1, y1, x2, y2)), 0) }, 0);
            // The segment belongs to the document's image, as the drawing tools of its viewer set it.
            create.SetScope(new ScopeID(m_document.ImageContainer.DefaultImage.NumericId));
            Assert.True(m_document.executeCommand(create));
            return create.CreatedObjectId;
        }

        [Fact]
        public void BrightPixelsPullTheCentroidAndADarkSegmentFallsBackToItsShape()
        {
            // Row 1 holds 1, 1, 1, 5 at x = 1..4; row 3 is dark.
            var pixels = new ushort[8 * 4];
            pixels[8 + 1] = pixels[8 + 2] = pixels[8 + 3] = 1;
            pixels[8 + 4] = 5;
            IPixelWriter2D writer = ((IPixelAccessorFactory)m_document.ImageContainer.DefaultImage).GetWriter();
            Assert.True(PixelType.UInt16.Info().WriteArray(writer, new Rectangle(0, 0, 8, 4), pixels, 0, 0, 0, 0));
            long bright = Segment(1, 1, 4, 1), dark = Segment(2, 3, 6, 3);

            var centroid = new IntensityCentroidFeatureDescriptor("test.intensity-centroid", "Intensity Centroid", 0);
            using (var context = FeatureContextFactory.Create(m_document, m_document.GetObjectStoreFactory(false), null, centroid))
            {
                var weighted = Assert.IsType<CenterFeature>(centroid.CalculateFeature(context, bright, CancellationToken.None));
                // (1 + 2 + 3 + 4 * 5) / 8, where the plain centre of x = 1..4 is 2.5.
                Assert.Equal(3.25, weighted.PixelX, 9);
                Assert.Equal(1, weighted.PixelY, 9);
                Assert.Equal(0, weighted.PixelZ, 9);

                // Without any intensity the centre of the segment's own pixels is taken.
                var plain = Assert.IsType<CenterFeature>(centroid.CalculateFeature(context, dark, CancellationToken.None));
                Assert.Equal(4, plain.PixelX, 9);
                Assert.Equal(3, plain.PixelY, 9);
            }
        }
    }
}
