using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.drawing;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstoreui.tools;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>
    /// Objects → "Move Objects Tool" as the program loads it: the tool activates in the 2D viewer
    /// with its options bar, and picks the objects the viewer's object layer shows under the mouse.
    /// </summary>
    [Collection("Documents")]
    public class MoveToolTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "movetool-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "movetoolhost-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();
        private readonly Form m_mainWindow = new Form();

        public MoveToolTests()
        {
            FeatureRegistry.Stop();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.objectstore.integration", "calnera.objectstoreui", "calnera.objectstore.figures" } },
                AppDomain.CurrentDomain.BaseDirectory);
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            m_mainWindow.CreateControl();
            IntPtr handle = m_mainWindow.Handle;
            BrowserUI.SetMainWindow(m_mainWindow);
        }

        public void Dispose()
        {
            BrowserUI.ToolManager.deactivateTool();
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            m_mainWindow.Dispose();
            m_launcher.Shutdown();
            File.Delete(m_preferencesFile);
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
        }

        private ViewerContext OpenViewer()
        {
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 32, 32));
            return BrowserUI.ViewerManager.openViewer(Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope)));
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 20000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Application.DoEvents();
        }

        private static StorageObject[] Objects(Document document)
        {
            using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
                return commands.GetObjects().ToArray();
        }

        private static void ActivateMoveTool(ViewerContext viewer)
        {
            Assert.True(BrowserUI.ToolManager.activateTool(BrowserUI.ToolManager.getTool("calnera.objectstoreui.tools.MoveTool"), viewer, null));
        }

        [Fact]
        public void MoveObjectsToolActivatesWithItsOptionsBar()
        {
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 32, 32));
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope)));
            ToolInfo info = BrowserUI.ToolManager.getTool("calnera.objectstoreui.tools.MoveTool");

            Assert.True(BrowserUI.ToolManager.activateTool(info, viewer, null));
            var bar = BrowserUI.ToolManager.getActiveTool().OptionsBar.Container.Controls.OfType<MoveToolOptionsBar>().Single();
            Assert.All(bar.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripButton>(), b => Assert.NotNull(b.Image));
        }

        [Fact]
        public void WandSegmentDraggedWithTheMoveToolStaysWhereItWasDropped_AfterSaveAndReopen()
        {
            ViewerContext viewer = OpenViewer();
            Document document = viewer.getDocument();
            // A bright 5 x 5 square at (8,8), made a segment by the magic wand.
            ushort[] pixels = new ushort[32 * 32];
            for (int y = 8; y <= 12; y++)
                for (int x = 8; x <= 12; x++)
                    pixels[y * 32 + x] = 40000;
            Assert.True(document.ImageContainer.DefaultImage.GetWriter2D().WriteArray(new Rectangle(0, 0, 32, 32), pixels, 0, 0, 0, 0));
            Assert.True(BrowserUI.ToolManager.activateTool(BrowserUI.ToolManager.getTool("calnera.objectstoreui.tools.magicwand"), viewer, null));
            ViewerInput.MoveAndClick(viewer, 10, 11);
            WaitFor(() => Objects(document).Length > 0);
            long id = Assert.Single(Objects(document)).Id;

            // Dragged from inside the segment by (10,6) view pixels, at zoom 1.
            ActivateMoveTool(viewer);
            ViewerInput.Down(viewer, 10, 11);
            ViewerInput.Move(viewer, 15, 14, MouseButtons.Left);
            ViewerInput.Move(viewer, 20, 17, MouseButtons.Left);
            ViewerInput.Up(viewer, 20, 17);
            WaitFor(() => Objects(document)[0].Bounds.X1 != 8);

            document.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(document));
            StorageObject moved = Assert.Single(Objects(Browser.DocumentHandler.getDocumentForFile(m_file, false)));
            Assert.Equal(id, moved.Id);
            Assert.Equal(new[] { 18, 22, 14, 18 }, new[] { moved.Bounds.X1, moved.Bounds.X2, moved.Bounds.Y1, moved.Bounds.Y2 });
        }

        [Fact]
        public void ClickOnAnObjectInTheViewerSelectsIt_AndAClickBesideItClearsTheSelection()
        {
            ViewerContext viewer = OpenViewer();
            Document document = viewer.getDocument();
            var create = new CreateRegionCommand(document, new Rectangle(4, 4, 8, 8), 0, 0);
            create.SetScope(document.GetObjectStoreFactory(false).GetScopeID(document.ImageContainer.DefaultImage));
            Assert.True(document.executeCommand(create));
            ActivateMoveTool(viewer);

            ViewerInput.Click(viewer, 7, 7);
            Assert.Equal(new[] { create.CreatedObjectId }, viewer.getStackViewModel().getViewSelection().ToArray());
            // The viewer draws the selected object's figure as selected.
            ObjectLayer layer = BrowserUI.ViewerManager.getLayeredPane(viewer).getObjectLayer();
            Assert.Contains(layer.FindAll(f => f.Selected), f => f.ObjectId == create.CreatedObjectId);

            ViewerInput.Click(viewer, 25, 25);
            Assert.True(viewer.getStackViewModel().getViewSelection().IsEmpty);
            Assert.Empty(layer.FindAll(f => f.Selected));
        }
    }
}
