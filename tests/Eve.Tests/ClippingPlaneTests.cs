using System;
using System.Drawing;
using System.IO;
using calnera;
using calnera.browser;
using calnera.browser.sectionalplane;
using calnera.eve;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using Xunit;

namespace Eve.Tests
{
    public class ClippingPlaneTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "eve-planes-" + Guid.NewGuid().ToString("N") + ".sis");

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            File.Delete(m_file);
        }

        [Fact]
        public void EnabledClippingPlanesArePublishedAsTheScopesSectionalPlanes()
        {
            var scopeDescription = new ScopeDescription("scope1", 1, PixelType.UInt16, 4, 1, new Rectangle(0, 0, 40, 30));
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scopeDescription));
            IImage5D scope = document.ImageContainer.DefaultImage;
            var planes = SectionalPlaneUserData.GetInstance(document);
            int changes = 0;
            planes.Changed += (s, e) => changes++;

            // The first plane cuts at z-voxel 3 (render z 6 at voxel size 2) and faces along -y after a
            // quarter turn about x; the second is switched off.
            var slices = new[]
            {
                new DataSlice { Enabled = true, Position = new SharpDX.Vector3(10, 20, 6), FirstRotationAngle = 90 },
                new DataSlice { Enabled = false, Position = new SharpDX.Vector3(1, 1, 1) },
                new DataSlice { Enabled = true, Position = new SharpDX.Vector3(0, 0, 2) }
            };
            calnera.eveviewer.Utilities.WriteSectionalPlaneInterop(document, scope, slices, 2, new SharpDX.Vector3(1, 1, 2), new SharpDX.Vector3(40, 30, 4), 1f);

            SectionalPlane[] all = planes.GetAll();
            Assert.Equal(new[] { "Clipping Plane 1", "Clipping Plane 3" }, Array.ConvertAll(all, p => p.Name));
            Assert.All(all, p => Assert.Equal(scope.Id, p.ScopeId));
            Assert.Equal((10.0, 20.0, 3.0, 2), (all[0].X, all[0].Y, all[0].Z, all[0].Frame));
            Assert.Equal(0, all[0].vX, 3);
            Assert.Equal(1, Math.Abs(all[0].vY), 3);
            Assert.Equal(0, all[0].vZ, 3);
            Assert.Equal((0.0, 0.0, 1.0), (all[1].vX, all[1].vY, all[1].vZ));

            // Publishing again replaces the scope's planes instead of adding to them.
            slices[2].Enabled = false;
            calnera.eveviewer.Utilities.WriteSectionalPlaneInterop(document, scope, slices, 2, new SharpDX.Vector3(1, 1, 2), new SharpDX.Vector3(40, 30, 4), 1f);
            Assert.Single(planes.GetAll());
            Assert.Equal(2, changes);
        }

        [Fact]
        public void ObjectClippingMasksAPlaneReadAgainWithALargerRegion()
        {
            // Clipping to an empty object list blocks every pixel of the plane.
            var mask = new calnera.eveviewer.geometry.Objects.ObjectClippingMask(null, null, new calnera.eveviewer.geometry.Objects.ObjectClippingInfo());
            var transform = new calnera.eveviewer.geometry.Objects.ObjectClippingTransform { ScaleX = 1, ScaleY = 1 };
            var full = new Rectangle(0, 0, 40, 30);
            var small = new byte[] { 7, 7, 7, 7 };
            mask.MaskPlane(PixelType.UInt8, small, new Rectangle(0, 0, 2, 2), full, 0, 0, transform);

            // The same plane read as a 4x4 tile gets a mask of its own size.
            var large = new byte[16];
            for (int i = 0; i < large.Length; i++) large[i] = 7;
            mask.MaskPlane(PixelType.UInt8, large, new Rectangle(0, 0, 4, 4), full, 0, 0, transform);

            Assert.Equal(new byte[4], small);
            Assert.Equal(new byte[16], large);
        }
    }
}
