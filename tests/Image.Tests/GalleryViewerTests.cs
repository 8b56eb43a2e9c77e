using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.gallery;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Xunit;
using Document = calnera.browser.Document;

namespace Image.Tests
{
    /// <summary>The gallery viewer: an image of three planes shown as thumbnails through "Show Gallery View".</summary>
    [Collection("Host")]
    public class GalleryViewerTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "gallery-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "gallery-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                form.Close();
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(m_preferencesFile);
        }

        /// <summary>Opens an image of the time points and planes and shows it in the gallery viewer.</summary>
        private GalleryViewerControl ShowGallery(int frames, int planes, out ViewerContext viewerContext)
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Image.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            Document created = Browser.DocumentHandler.createDocument(m_file,
                new StackDescription(new ScopeDescription("planes", 1, PixelType.UInt8, frames, planes, new Rectangle(0, 0, 8, 8))));
            created.Save();
            Browser.DocumentHandler.closeDocument(created);
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            viewerContext = BrowserUI.ViewerManager.getActiveViewerContext();
            Assert.True(BrowserUI.ActionManager.runAction("galleryview.showGalleryView", viewerContext));
            return (GalleryViewerControl)BrowserUI.ViewerManager.getActiveViewer().getViewerControl();
        }

        [Fact]
        public void TimePointsAndPlanes_GroupThePlanesOfEachTimePoint_AndSelectingOneMovesFrameAndPlane()
        {
            GalleryViewerControl gallery = ShowGallery(2, 3, out ViewerContext viewerContext);
            var provider = (ImageStackGalleryItemProvider)gallery.ItemProvider;
            var form = new Form { ClientSize = new Size(400, 300) };
            gallery.Dock = DockStyle.Fill;
            form.Controls.Add(gallery);
            form.Show();

            provider.Type = calnera.shareui.controls.ImageStackGalleryItemProviderType.TicksAndPlanes;
            GalleryItemGroup[] groups = provider.ItemGroups.ToArray();
            Assert.Equal(2, groups.Length);
            Assert.All(groups, g => Assert.Equal(3, g.getItemCount()));
            Assert.Equal("Plane 3, Time Point 2", groups[1].getItem(2).Label);

            gallery.setSelection(groups[1].createReference(2));
            Assert.Equal(1u, viewerContext.getStackViewModel().getTick());
            Assert.Equal(2u, viewerContext.getStackViewModel().getPlane());

            // A time-point strip has one item a time point, labelled with the plane shown.
            provider.Type = calnera.shareui.controls.ImageStackGalleryItemProviderType.Ticks;
            GalleryItemGroup ticks = provider.ItemGroups.Single();
            Assert.Equal(2, ticks.getItemCount());
            Assert.Equal("Time Point 1, Plane 3", ticks.getItem(0).Label);
        }

        [Fact]
        public void ShowGalleryView_ShowsOneThumbnailAPlane_AndClickingOneMovesTheViewToItsPlane()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Image.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            Document created = Browser.DocumentHandler.createDocument(m_file,
                new StackDescription(new ScopeDescription("planes", 1, PixelType.UInt8, 1, 3, new Rectangle(0, 0, 8, 8))));
            created.Save();
            Browser.DocumentHandler.closeDocument(created);
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            ViewerContext viewerContext = BrowserUI.ViewerManager.getActiveViewerContext();

            Assert.True(BrowserUI.ActionManager.runAction("galleryview.showGalleryView", viewerContext));
            Assert.Equal("galleryviewplugin.viewer.gallery", viewerContext.getViewerFactoryId());
            Assert.IsType<GalleryStackViewModel>(viewerContext.getViewModel());

            var gallery = (GalleryViewerControl)BrowserUI.ViewerManager.getActiveViewer().getViewerControl();
            using (var form = new Form { ClientSize = new Size(400, 300) })
            {
                gallery.Dock = DockStyle.Fill;
                form.Controls.Add(gallery);
                form.Show();
                gallery.resumeLayout();
                Application.DoEvents();

                GalleryItemGroup planes = gallery.ItemProvider.ItemGroups.Single();
                Assert.Equal(3, planes.getItemCount());
                Assert.Equal("Plane 2", planes.getItem(1).Label);
                using (System.Drawing.Image thumbnail = new ImageStackGalleryItemThumbnailer(64).createThumbnail(planes.getItem(1)))
                    Assert.Equal(new Size(64, 64), thumbnail.Size);

                gallery.setSelection(planes.createReference(2));
                Assert.Equal(2u, viewerContext.getStackViewModel().getPlane());
            }
        }

        [Fact]
        public void DoubleClickingTheThirdPlanesThumbnail_ShowsPlane3InThe2DViewer()
        {
            GalleryViewerControl gallery = ShowGallery(1, 3, out ViewerContext viewerContext);
            GalleryItemGroup planes = gallery.ItemProvider.ItemGroups.Single();
            gallery.setSelection(planes.createReference(2));

            gallery.onSelectionDoubleClicked(planes.createReference(2));
            Assert.Equal("stackviewmodule.viewer.2D", viewerContext.getViewerFactoryId());
            Assert.Equal(2u, viewerContext.getStackViewModel().getPlane());
        }

        [Fact]
        public void ClosingTheGalleryViewer_DisposesItsGroupsAfterTheContext()
        {
            ShowGallery(1, 3, out ViewerContext viewerContext);
            // The host tells of the context's disposal before the viewer's groups are disposed.
            Assert.True(BrowserUI.ViewerManager.closeViewer(BrowserUI.ViewerManager.getActiveViewer()));
            Assert.Empty(BrowserUI.ViewerManager.getViewers());
            Assert.False(viewerContext.hasDocument());
        }
    }
}
