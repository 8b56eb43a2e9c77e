using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore.features;
using calnera.objectstoreui.tools;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>Objects → "Move Objects Tool" as the program loads it: the tool activates in the 2D viewer with its options bar.</summary>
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
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.objectstore.integration", "calnera.objectstoreui" } },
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
    }
}
