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
using calnera.objectstore.features;
using calnera.objectstoreui.tools;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>Magic wand tool of the 2D viewer: a click grows a segment over the similar pixels around it.</summary>
    [Collection("Documents")]
    public class MagicWandToolTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "magicwand-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "magicwandhost-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();
        private readonly Form m_mainWindow = new Form();

        public MagicWandToolTests()
        {
            FeatureRegistry.Stop();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.objectstore.integration" } },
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

        private ViewerContext OpenViewer(int frames)
        {
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, frames, 1, new Rectangle(0, 0, 32, 32));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            return BrowserUI.ViewerManager.openViewer(document);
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

        [Fact]
        public void ClickOnABrightSquareMakesASegmentOfTheSquare()
        {
            ViewerContext viewer = OpenViewer(1);
            // A bright 5 x 5 square at (8,8) on a dark image.
            ushort[] pixels = new ushort[32 * 32];
            for (int y = 8; y <= 12; y++)
                for (int x = 8; x <= 12; x++)
                    pixels[y * 32 + x] = 40000;
            IPixelWriter2D writer = viewer.getDocument().ImageContainer.DefaultImage.GetWriter2D();
            Assert.True(writer.WriteArray(new Rectangle(0, 0, 32, 32), pixels, 0, 0, 0, 0));

            // A viewer of 40 x 40 pixels: the wand searches a box of half its side around the cursor.
            viewer.setViewerBounds(new Rectangle(0, 0, 40, 40));
            var info = new MagicWandToolInfo();
            var tool = new Tool(info, viewer);
            Assert.True(info.onActivateTool(tool, false, null));
            Document document = viewer.getDocument();

            ViewerInput.MoveAndClick(viewer, 10, 11);

            // The region grows in a job; the segment is made when it finishes.
            StorageObject segment = null;
            WaitFor(() =>
            {
                using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
                    segment = commands.GetObjects().FirstOrDefault();
                return segment != null;
            });
            Assert.NotNull(segment);
            Assert.Equal(new[] { 8, 12, 8, 12 }, new[] { segment.Bounds.X1, segment.Bounds.X2, segment.Bounds.Y1, segment.Bounds.Y2 });
            // The new segment is the view's selection.
            Assert.Equal(new[] { segment.Id }, viewer.getStackViewModel().getViewSelection().ToArray());
            info.onDeactivateTool(tool, false);
        }
    }
}
