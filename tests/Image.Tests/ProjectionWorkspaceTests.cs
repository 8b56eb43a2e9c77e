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
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using projection;
using projection.viewer;
using Xunit;
using Document = calnera.browser.Document;

namespace Image.Tests
{
    /// <summary>
    /// The projection plug-in's viewer on an image opened through File/Open, and the main
    /// window's workspace (a grid of viewers) that its "View as 3D Sectional Plane" sets.
    /// </summary>
    [Collection("Host")]
    public class ProjectionWorkspaceTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "projectionws-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "projectionws-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();
        private readonly List<Control> m_controls = new List<Control>();

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            foreach (Control control in m_controls)
                control.Dispose();
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(m_preferencesFile);
        }

        // Three 3 x 2 planes: the maximum of each pixel lies in another plane.
        private static readonly ushort[][] Planes =
        {
            new ushort[] { 5, 1, 9, 2, 7, 3 },
            new ushort[] { 8, 4, 2, 6, 1, 3 },
            new ushort[] { 1, 6, 4, 9, 2, 3 },
        };

        private ViewerContext OpenImage()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Image.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 3, new Rectangle(0, 0, 3, 2));
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            for (int z = 0; z < 3; z++)
                Assert.True(created.ImageContainer.DefaultImage.TryGetScope().WriteChannelData(Planes[z], new Rectangle(0, 0, 3, 2), 0, z, 0));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            return BrowserUI.ViewerManager.getActiveViewerContext();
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

        [Fact]
        public void ProjectionViewer_UpdateShowsTheMaximumAlongZ_OfTheOpenImage()
        {
            Document document = OpenImage().getDocument();
            // The viewer type the plug-in registers; its control's mode switch is WPF, which
            // Mono can't load, so its WinForms settings panel and canvas are set up as it does.
            ViewerContext projectionViewer = BrowserUI.ViewerManager.openViewer(document, "projectionmodule.viewer.projection");
            var model = Assert.IsType<ProjectionViewerModel>(projectionViewer.getViewModel());
            var canvas = new Canvas { Storage = model.Info.TargetStorage, ClientSize = new Size(100, 100) };
            var settings = new ProjectionSettingsControl();
            m_controls.Add(settings);
            m_controls.Add(canvas);
            settings.Canvas = canvas;
            // The first time point, as the viewer's frame control picks it.
            model.setTick(0);
            settings.Model = model;
            Application.DoEvents();

            AllControls(settings).OfType<Button>().Single(b => b.Text == "Update").PerformClick();
            DateTime end = DateTime.Now.AddSeconds(20);
            while (Browser.JobManager.getAllJobs().Any() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }

            IImage5D projected = model.Info.TargetStorage.Scope;
            Assert.NotNull(projected);
            Assert.Equal(new Size(3, 2), projected.Bounds.Bounds2D.Size);
            var read = new ushort[6];
            Assert.True(projected.TryGetScope().ReadChannelData(new Rectangle(0, 0, 3, 2), new Rectangle(0, 0, 3, 2), read, 0, 0, 0));
            Assert.Equal(new ushort[] { 8, 6, 9, 9, 7, 3 }, read);
        }

        [Fact]
        public void ProjectionSettings_FrameChangeKeepsTheChosenXRange()
        {
            Document document = OpenImage().getDocument();
            ViewerContext projectionViewer = BrowserUI.ViewerManager.openViewer(document, "projectionmodule.viewer.projection");
            var model = Assert.IsType<ProjectionViewerModel>(projectionViewer.getViewModel());
            var canvas = new Canvas { Storage = model.Info.TargetStorage, ClientSize = new Size(100, 100) };
            var settings = new ProjectionSettingsControl();
            m_controls.Add(settings);
            m_controls.Add(canvas);
            settings.Canvas = canvas;
            model.setTick(0);
            settings.Model = model;
            Application.DoEvents();
            var sliderX = AllControls(settings).OfType<BrowserControls.SliderControl>().Single(s => s.Name == "m_horizontalSlider");
            sliderX.LeftValue = 1;

            settings.handleProjectionModelChanged(ProjectionModelChanges.Frame);
            Application.DoEvents();

            Assert.Equal(1, sliderX.LeftValue);
        }

        [Fact]
        public void Workspace_ShowsItsGridOfViewersOnTheActiveDocument_AndANewViewerAlone()
        {
            ViewerContext opened = OpenImage();
            Document document = opened.getDocument();
            BrowserUI.ViewerManager.ViewerFactoryRegistry.registerViewerFactory(new PanelViewerFactory(PanelViewerFactory.ID));
            BrowserUI.ViewerManager.ViewerFactoryRegistry.registerViewerFactory(new PanelViewerFactory(PanelViewerFactory.OtherID));
            using (var window = new BrowserWindow())
            {
                window.Show();
                Assert.Same(opened, window.GetViewer(0, 0).getViewerContext());
                var workspace = new Workspace { UseViewerSetup = true };
                workspace.ViewerSetup.Size = new Size(2, 1);
                workspace.ViewerSetup.SetViewerFactoryId(0, 0, PanelViewerFactory.ID);
                window.Workspace = workspace;

                Viewer gallery = window.GetViewer(0, 0);
                Viewer second = window.GetViewer(1, 0);
                Assert.Equal(PanelViewerFactory.ID, gallery.getViewerFactory().Id);
                Assert.Same(document, gallery.getViewerContext().getDocument());
                Assert.Same(document, second.getViewerContext().getDocument());
                Assert.Null(window.GetViewer(2, 0));
                Assert.Same(window.ViewerArea, gallery.getViewerControl().getControl().Parent.Parent);
                // The viewer shown before the workspace is closed; the document stays open.
                Assert.DoesNotContain(BrowserUI.ViewerManager.getViewers(), v => v.getViewerContext() == opened);
                Assert.Contains(document, Browser.DocumentHandler.getOpenDocuments());

                // A viewer of the grid that changes its type shows the control of the new type.
                Control before = gallery.getViewerControl().getControl();
                gallery.getViewerContext().setViewerFactory(BrowserUI.ViewerManager.ViewerFactoryRegistry.getViewerFactory(PanelViewerFactory.OtherID));
                Control after = window.GetViewer(0, 0).getViewerControl().getControl();
                Assert.NotSame(before, after);
                Assert.True(before.IsDisposed);
                Assert.Same(window.ViewerArea, after.Parent.Parent);

                ViewerContext another = BrowserUI.ViewerManager.openViewer(document, PanelViewerFactory.ID);
                Assert.Same(another, window.GetViewer(0, 0).getViewerContext());
                Assert.Null(window.GetViewer(1, 0));
                Assert.Null(window.Workspace);
            }
        }
    
        /// <summary>A viewer type whose control is a plain panel.</summary>
        private class PanelViewerFactory : ViewerFactory
        {
            public const string ID = "imagetests.viewer.panel";
            public const string OtherID = "imagetests.viewer.otherpanel";

            public PanelViewerFactory(string id)
            {
                Id = id;
            }

            public override ViewModel createViewModel(ViewModelEventHandler viewModelEventHandler) => new StackViewModel(viewModelEventHandler);

            public override ViewerControl createViewerControl(ViewerContext viewerContext) => new PanelViewer();
        }

        private class PanelViewer : Panel, ViewerControl
        {
            public Control getControl() => this;

            public Control getKeyControl() => this;

            public Control getMouseControl() => this;

            public object GetViewerSettings() => null;

            public calnera.browser.drawing.LayeredPane getLayeredPane() => null;
        }
    }
}
