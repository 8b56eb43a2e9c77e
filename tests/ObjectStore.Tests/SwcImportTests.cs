using System;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.browser;
using calnera.browser.drawing;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstore.commands.jobs;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>"Import Objects..." of an SWC file: its nodes become one trace object of the image, undoable.</summary>
    [Collection("Documents")]
    public class SwcImportTests : IDisposable
    {
        private readonly string m_document = Path.Combine(Path.GetTempPath(), "swcdoc-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "trace-" + Guid.NewGuid().ToString("N") + ".swc");

        public SwcImportTests()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
        }

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            foreach (var file in new[] { m_document, m_file, Path.ChangeExtension(m_document, ".objects") })
                File.Delete(file);
        }

        [Fact]
        public void SwcTraceIsImportedAsOneTraceObject_AndUndoRemovesIt()
        {
            File.WriteAllText(m_file, "# a soma and a branch\n1 1 6 6 0 2 -1\n2 3 8 7 0 1 1\n3 3 10 9 0 1 2\n4 3 12 12 0 1 3\n5 3 11 6 0 1 2\n");
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 16, 16));
            Document document = Browser.DocumentHandler.createDocument(m_document, new StackDescription(scope));
            ScopeID target = document.GetObjectStoreFactory(false).GetScopeID(document.ImageContainer.DefaultImage);

            Assert.Equal(JobResult.OK, new ObjectImportExportJob(m_file, document, target, false).run(new NullProgressMonitor()));

            using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
            {
                var trace = Assert.Single(commands.GetObjects());
                Assert.Equal(ObjectTypes.Trace, commands.GetObjectType(trace.Id));
                // Root, branch point and the two leaves are nodes; node 3 lies on the edge between 2 and 4.
                var nodes = commands.GetTraceLayout(trace.Id).Trace.Components.SelectMany(c => c.Nodes).Select(n => (n.Position.X, n.Position.Y)).ToArray();
                Assert.Equal(new[] { (6.0, 6.0), (8.0, 7.0), (11.0, 6.0), (12.0, 12.0) }, nodes.Distinct().OrderBy(n => n.X));
            }
            Assert.True(document.getCommandStack().undo());
            using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
                Assert.Empty(commands.GetObjects());
        }
    }

    /// <summary>An SWC trace imported into the open document is drawn by the 2D viewer on the planes it spans.</summary>
    [Collection("Documents")]
    public class SwcTraceViewerTests : IDisposable
    {
        private readonly string m_document = Path.Combine(Path.GetTempPath(), "swcview-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "traceview-" + Guid.NewGuid().ToString("N") + ".swc");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "swcviewhost-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public SwcTraceViewerTests()
        {
            FeatureRegistry.Stop();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.objectstore.integration", "calnera.objectstore.figures" } },
                AppDomain.CurrentDomain.BaseDirectory);
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
        }

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            m_launcher.Shutdown();
            foreach (var file in new[] { m_document, m_file, m_preferencesFile, Path.ChangeExtension(m_document, ".objects") })
                File.Delete(file);
        }

        [Fact]
        public void ImportedTraceIsDrawnOnItsPlanes()
        {
            // From (6,6) on plane 0 to (12,12) on plane 2.
            File.WriteAllText(m_file, "1 1 6 6 0 1 -1\n2 3 9 9 1 1 1\n3 3 12 12 2 1 2\n");
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 3, new Rectangle(0, 0, 16, 16));
            Document document = Browser.DocumentHandler.createDocument(m_document, new StackDescription(scope));
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(document);
            ScopeID target = document.GetObjectStoreFactory(false).GetScopeID(document.ImageContainer.DefaultImage);
            Assert.Equal(JobResult.OK, new ObjectImportExportJob(m_file, document, target, false).run(new NullProgressMonitor()));
            long trace;
            using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
                trace = Assert.Single(commands.GetObjects()).Id;

            ObjectLayer layer = BrowserUI.ViewerManager.getLayeredPane(viewer).getObjectLayer();
            foreach (uint plane in new uint[] { 0, 2 })
            {
                viewer.getStackViewModel().setPlane(plane);
                System.Windows.Forms.Application.DoEvents();
                Assert.Contains(layer.FindAll(f => f.ObjectId == trace), f => f.ObjectBounds.IntersectsWith(new Rectangle(5, 5, 8, 8)));
            }
        }
    }
}
