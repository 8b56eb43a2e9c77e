using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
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
    /// <summary>The symmetry 2D feature (104) of a segment, made by its factory the way its editor (109) makes it.</summary>
    [Collection("Documents")]
    public class SymmetryFeatureTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "symmetry-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly Document m_document;

        public SymmetryFeatureTests()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 16, 12));
            m_document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
        }

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
        }

        private long Segment(RegionMask mask)
        {
            var create = new CreateSegmentCommand(m_document, new List<Geometry> { new RegionMaskGeometry(mask, 0) }, 0);
            create.SetScope(new ScopeID(m_document.ImageContainer.DefaultImage.NumericId));
            Assert.True(m_document.executeCommand(create));
            return create.CreatedObjectId;
        }

        private static IFeatureDescriptor<IFeature> Create(IFeatureDescriptorFactory<IFeature> factory, int channel, int radial, int angular)
        {
            var parameter = new Symmetry2DFeatureParameter { Channel = channel, RadialDependency = radial, AngularDependency = angular };
            return (IFeatureDescriptor<IFeature>)factory.CreateFromJson(null, null, parameter.ToJSON(), "3.1");
        }

        [Fact]
        public void ASquareIsSymmetricAndAnLShapeOrABrightCornerIsNot()
        {
            var registry = FeatureTests.Registry();
            // The centroid the descriptor asks the registry for, and the symmetry factory, as 104's provider registers them.
            registry.RegisterFeature(new CenterGeometryFeatureDescriptor());
            registry.RegisterFeatureDescriptorFactory(new Symmetry2DFeatureDescriptorFactory());
            var factory = registry.GetFeatureDescriptorFactory(Symmetry2DFeatureDescriptorFactory.ID);

            // A bright pixel in the square's top left corner.
            var pixels = Enumerable.Repeat((ushort)10, 16 * 12).ToArray();
            pixels[2 * 16 + 2] = 200;
            IPixelWriter2D writer = ((IPixelAccessorFactory)m_document.ImageContainer.DefaultImage).GetWriter();
            Assert.True(PixelType.UInt16.Info().WriteArray(writer, new Rectangle(0, 0, 16, 12), pixels, 0, 0, 0, 0));

            long square = Segment(RegionMask.Full(new Bounds2D(2, 2, 6, 6)));
            // An L: a one pixel wide bar down x = 9 and a foot along y = 6 to x = 13.
            var rows = Enumerable.Range(2, 5).Select(y => y < 6 ? Scanline.Full(9, 9) : Scanline.Full(9, 13)).ToArray();
            long l = Segment(new RegionMask(new Bounds2D(9, 2, 13, 6), rows));

            var shape = Create(factory, -1, 0, 1);
            var intensity = Create(factory, 0, 0, 1);
            Assert.Equal(Symmetry2DFeatureDescriptorFactory.GetFeatureId(-1, 0, 1), shape.Id);
            Assert.True(shape.IsObjectSupported((byte)ObjectType.Segment));
            Assert.False(shape.IsObjectSupported((byte)ObjectType.Track));

            var descriptors = new[] { shape, intensity };
            using (var context = FeatureContextFactory.Create(m_document, m_document.GetObjectStoreFactory(false), null, descriptors))
            {
                var squareFeatures = FeatureLoader.Load(context, square, descriptors, CancellationToken.None);
                var lFeatures = FeatureLoader.Load(context, l, descriptors, CancellationToken.None);

                // Length 0 is a shape whose pixels balance around their centroid.
                Assert.Equal(0, squareFeatures[0].GetDoubleValue(0), 9);
                // An orientation needs a length: none for the square.
                Assert.Equal(0, squareFeatures[0].GetDoubleValue(1), 9);
                Assert.True(lFeatures[0].GetDoubleValue(0) > 0.1);
                // The L leans to its corner at (9, 6), down and to the left of its centroid.
                double orientation = lFeatures[0].GetDoubleValue(1);
                Assert.True(Math.Cos(orientation) < 0 && Math.Sin(orientation) > 0);

                // Weighted by the image, the bright corner pulls the square towards it.
                Assert.True(squareFeatures[1].GetDoubleValue(0) > 0.1);
            }
        }
    }
}
