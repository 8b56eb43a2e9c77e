using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.visionui;
using Xunit;

namespace Eve.Tests
{
    /// <summary>The magic wand's object job, as the 4D viewer's magic wand schedules it on a click.</summary>
    public class MagicWandJobTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "eve-wand-" + Guid.NewGuid().ToString("N") + ".sis");

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            File.Delete(m_file);
        }

        [Fact]
        public void ClickOnABrightBlobGrowsItThroughItsPlanesButNotToASeparateOne()
        {
            var bounds = new Rectangle(0, 0, 16, 16);
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 8, bounds)));
            var stack = document.TryGetImageStack().DefaultScope;
            for (int z = 0; z < 8; z++)
            {
                var plane = new byte[16 * 16];
                for (int y = 0; y < 16; y++)
                    for (int x = 0; x < 16; x++)
                        // A 4x4 blob on planes 2 to 4, and a separate bright pixel far from it.
                        plane[y * 16 + x] = (byte)((z >= 2 && z <= 4 && x >= 3 && x < 7 && y >= 5 && y < 9) || (x == 14 && y == 14) ? 200 : 10);
                Assert.True(stack.WriteChannelData(plane, bounds, 0, z, 0));
            }

            var info = new ViewModelInfo
            {
                Minimums = new Dictionary<uint, float> { { 0, 100 } },
                CurrentView = bounds, ScopeView = bounds, Location = new Point(4, 6), Plane = 3, FirstPlane = 0, LastPlane = 7, Is3D = true,
            };
            var job = new ObjectCreationJob(document.ImageContainer.DefaultImage, info, document);

            Assert.Equal(JobResult.Success, job.run(new NullProgressMonitor()));
            List<Geometry> planes = job.getPolylineList();
            Assert.Equal(new[] { 2, 3, 4 }, planes.Select(g => g.Bounds.Z1).ToArray());
            Assert.All(planes, g => Assert.Equal(16, g.GetRegionMask().GetVoxelCount()));

            // A click on the dark background grows nothing.
            info.Location = new Point(0, 0);
            Assert.Equal(JobResult.Failed, new ObjectCreationJob(document.ImageContainer.DefaultImage, info, document).run(new NullProgressMonitor()));
        }
    }
}
