using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.objectstore.math;
using calnera.vision.launcher;
using calneraPro;
using projection;
using Xunit;

namespace Image.Tests
{
    [Collection("Host")]
    public class ProjectionJobTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "projectionjob-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "projectionjob-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(m_preferencesFile);
        }

        // A 3 x 2 stack of 3 planes: the maximum is spread over the planes, the minimum too.
        private static readonly ushort[][] Planes =
        {
            new ushort[] { 5, 1, 9, 2, 7, 3 },
            new ushort[] { 8, 4, 2, 6, 1, 3 },
            new ushort[] { 1, 6, 4, 9, 2, 3 },
        };

        private ushort[] Project(ProjectionAxis axis, bool minimum, Rectangle expectedPlane, Plane3D? sectionalPlane = null)
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var description = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 3, new Rectangle(0, 0, 3, 2));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(description));
            IImage5D source = document.ImageContainer.DefaultImage;
            for (int z = 0; z < 3; z++)
                Assert.True(source.TryGetScope().WriteChannelData(Planes[z], new Rectangle(0, 0, 3, 2), 0, z, 0));

            var info = new ProjectionInfo
            {
                Document = document,
                SourceScope = source,
                SourceChannels = new uint[] { 0 },
                TargetStorage = ProjectionStorage.CreatePreviewStorage(document),
                PreviewSize = new Size(100, 100),
                ProjectionAxis = axis,
                RangeX = new projection.Range(0, 2),
                RangeY = new projection.Range(0, 1),
                RangeZ = new projection.Range(1, 3),
                RangeT = new projection.Range(1, 1),
                UseMinimumProjection = minimum,
                FullResolution = true,
            };
            Browser.JobManager.schedule(sectionalPlane == null ? new ProjectionCalculatorJob(info) : (calnera.browser.jobs.Job)new SectionalPlaneCalculatorJob(info, sectionalPlane.Value));
            DateTime end = DateTime.Now.AddSeconds(10);
            while (Browser.JobManager.getAllJobs().Any() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }

            IImage5D target = info.TargetStorage.Scope;
            Assert.NotNull(target);
            Assert.Equal(expectedPlane, target.TryGetScope().GetPlaneRectangle(0, 0));
            var read = new ushort[expectedPlane.Width * expectedPlane.Height];
            Assert.True(target.TryGetScope().ReadChannelData(expectedPlane, expectedPlane, read, 0, 0, 0));
            return read;
        }

        [Fact]
        public void MaximumProjectionAlongZ_KeepsThePerPixelMaximumOfThePlanes()
        {
            ushort[] result = Project(ProjectionAxis.XYoverZ, false, new Rectangle(0, 0, 3, 2));
            Assert.Equal(new ushort[] { 8, 6, 9, 9, 7, 3 }, result);
        }

        [Fact]
        public void MinimumProjectionAlongY_GivesOneRowPerPlaneWithTheColumnMinimum()
        {
            // XZ target: X across, one row per source plane, each the minimum over the two rows.
            ushort[] result = Project(ProjectionAxis.XZoverY, true, new Rectangle(0, 0, 3, 3));
            Assert.Equal(new ushort[] { 2, 1, 3, 6, 1, 2, 1, 2, 3 }, result);
        }
    
        [Fact]
        public void SectionalPlaneAcrossZ_ShowsThePlaneItCuts()
        {
            // A plane with a Z normal through z = 1 cuts the middle plane of the stack.
            ushort[] result = Project(ProjectionAxis.XYoverZ, false, new Rectangle(0, 0, 3, 2),
                new Plane3D(new Point3D(1, 1, 1), new Vector3D(0, 0, 1)));
            Assert.Equal(Planes[1], result);
        }
    }
}
