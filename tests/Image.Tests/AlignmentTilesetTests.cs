using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using calnera;
using calnera.alignment;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace Image.Tests
{
    [Collection("Host")]
    public class AlignmentTilesetTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "tiles-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_tileset = Path.Combine(Path.GetTempPath(), "tiles-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "tiles-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(m_tileset);
            File.Delete(m_preferencesFile);
        }

        [Fact]
        public void Tileset_GivesATileWithAnUnknownInputNoInput_AndLoadsTheRest()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            File.WriteAllText(m_tileset,
                "<tileset><tile input='missing' x='0' y='0' width='4' height='2'/>" +
                "<tile input='missing' x='4' y='0' width='4' height='2'/></tileset>");
            var tileset = new Tileset();
            tileset.Load(m_tileset);

            Assert.Equal(2, tileset.Tiles.Length);
            Assert.Null(tileset.Tiles[0].Input);
            Assert.Equal(new Rectangle(4, 0, 4, 2), tileset.Tiles[1].Bounds);
        }

        [Fact]
        public void Tileset_LoadsTilesOfTheOpenImage_AndReadsEachTilesPixels()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var pixels = new ushort[8 * 2];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = (ushort)(100 + i);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 8, 2));
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            Assert.True(created.TryGetImageStack().DefaultScope.WriteChannelData(pixels, new Rectangle(0, 0, 8, 2), 0, 0, 0));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));

            // Two 4x2 tiles side by side; the second one takes its pixels from x = 4 of the input.
            File.WriteAllText(m_tileset,
                "<tileset><input id='in' stack='" + m_file + "'/><output id='out' stack='" + m_file + "'/>" +
                "<tile input='in' output='out' x='0' y='0' width='4' height='2'/>" +
                "<tile input='in' output='out' x='10' y='0' width='4' height='2' inputx='4' inputy='0'/></tileset>");
            var tileset = new Tileset();
            tileset.Load(m_tileset);

            Assert.Equal(2, tileset.Tiles.Length);
            Assert.Equal(new Rectangle(10, 0, 4, 2), tileset.Tiles[1].Bounds);
            Assert.Same(tileset.Tiles[0].Output, tileset.Tiles[1].Output);
            Assert.NotNull(tileset.Tiles[1].Output.Scope);

            using (ImageBuffer buffer = ImageBuffer.CreateNative(PixelType.uint8))
            {
                tileset.Tiles[1].Input.ReadImageData(tileset.Tiles[1], buffer, 0);
                Assert.Equal(PixelType.UInt16, buffer.PixelType);
                Assert.Equal(4, buffer.Width);
                var read = new short[8];
                Marshal.Copy(buffer.DataPtr, read, 0, 8);
                Assert.Equal(new short[] { 104, 105, 106, 107, 112, 113, 114, 115 }, read);
            }
        }
    }
}
