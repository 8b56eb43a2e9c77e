using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.image;
using calnera.data.transformation.control;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Xunit;
using Document = calnera.browser.Document;

namespace Image.Tests
{
    /// <summary>
    /// The transformation gallery (Data/Transform) on an image opened through File/Open: a
    /// transformation picked in it, set in its own panel and applied with OK.
    /// </summary>
    [Collection("Host")]
    public class TransformationGalleryTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "gallery-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "gallery-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(m_preferencesFile);
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in AllControls(child))
                    yield return grandChild;
            }
        }

        /// <summary>A click as the user makes it, on a window that is not shown.</summary>
        private static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        private static void WaitForJobs(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while ((Browser.JobManager.getAllJobs().Any() || !done()) && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void Flipping_MirrorsTheRowsIntoANewImageSet_AndUndoRemovesIt()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Image.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 4, 2));
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            Assert.True(created.ImageContainer.DefaultImage.TryGetScope().WriteChannelData(new ushort[] { 1, 2, 3, 4, 5, 6, 7, 8 }, new Rectangle(0, 0, 4, 2), 0, 0, 0));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            ViewerContext viewerContext = BrowserUI.ViewerManager.getActiveViewerContext();
            Document document = viewerContext.getDocument();

            using (var gallery = new DataTransformationGallery(viewerContext, null))
            {
                // The window's controls are made without showing it: the slider images of the
                // range control are not in BrowserControls here.
                Assert.NotEqual(IntPtr.Zero, gallery.Handle);
                gallery.SelectTransformation("calnera.data.transformation.geometry.DataFlipping");
                Application.DoEvents();
                // The check box turns on and tells the panel.
                CheckBox flipX = AllControls(gallery).OfType<CheckBox>().Single(c => c.Name == "m_flipXAxisButton");
                Click(flipX);
                Assert.True(flipX.Checked);
                WaitForJobs(() => true);
                Button ok = AllControls(gallery).OfType<Button>().Single(b => b.Name == "m_okButton");
                Assert.True(ok.Enabled);
                Click(ok);
                WaitForJobs(() => document.ImageContainer.ImageCount == 2);
            }

            Assert.Equal(2, document.ImageContainer.ImageCount);
            IImage5D flipped = document.ImageContainer.GetImageAt(1);
            var read = new ushort[8];
            Assert.True(flipped.TryGetScope().ReadChannelData(new Rectangle(0, 0, 4, 2), new Rectangle(0, 0, 4, 2), read, 0, 0, 0));
            Assert.Equal(new ushort[] { 4, 3, 2, 1, 8, 7, 6, 5 }, read);

            Assert.True(document.getCommandStack().undo());
            Assert.Equal(1, document.ImageContainer.ImageCount);
        }
    
        [Fact]
        public void RotateStack_WithItsSixArguments_TurnsTheRowsIntoPlanes()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Image.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            // Two planes of 2x2 pixels, 1 µm voxels.
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 2, new Rectangle(0, 0, 2, 2)) { PixelSize = new PixelSize(1, 1, 1) };
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            Assert.True(created.ImageContainer.DefaultImage.TryGetScope().WriteChannelData(new ushort[] { 1, 2, 3, 4 }, new Rectangle(0, 0, 2, 2), 0, 0, 0));
            Assert.True(created.ImageContainer.DefaultImage.TryGetScope().WriteChannelData(new ushort[] { 5, 6, 7, 8 }, new Rectangle(0, 0, 2, 2), 0, 1, 0));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            ViewerContext viewerContext = BrowserUI.ViewerManager.getActiveViewerContext();
            Document document = viewerContext.getDocument();

            // Source image set, the plane to look along (its normal is the y axis), the time
            // points (1-based), then the target: no new file, a new image set "Rotated".
            var plane = new calnera.objectstore.math.Plane3D(new calnera.objectstore.math.Point3D(0, 0, 0), new calnera.objectstore.math.Vector3D(0, 1, 0));
            Assert.True(BrowserUI.ActionManager.runAction("datatransformation.rotatestack", viewerContext, new object[] { "scope1", plane, new projection.Range(1, 1), null, "Rotated", null }));
            WaitForJobs(() => document.ImageContainer.GetImage("Rotated") != null && document.getCommandStack().getNumberOfUndos() > 0);

            var result = document.ImageContainer.GetImage("Rotated").TryGetScope();
            Assert.Equal(2, result.GetPlaneCount(0));
            var planes = Enumerable.Range(0, 2).Select(p =>
            {
                Rectangle bounds = result.GetPlaneRectangle(0, p);
                var values = new ushort[bounds.Width * bounds.Height];
                Assert.True(result.ReadChannelData(bounds, bounds, values, 0, p, 0));
                return string.Join(",", values.OrderBy(v => v));
            }).OrderBy(v => v).ToArray();
            Assert.Equal(new[] { "1,2,5,6", "3,4,7,8" }, planes);
        }
    }
}
