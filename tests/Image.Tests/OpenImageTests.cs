using System;
using System.Drawing;
using System.IO;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using imagecore.interop;
using Xunit;

namespace Image.Tests
{
    [Collection("Host")]
    public class OpenImageTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "image-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "image-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
            {
                BrowserUI.ViewerManager.closeViewer(viewer);
            }
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
            {
                Browser.DocumentHandler.closeDocument(document);
            }
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(m_preferencesFile);
        }

        private static readonly ushort[] Pixels = { 1, 2, 3, 4, 500, 600, 700, 800, 65535, 0, 9, 10 };

        private void StartHost()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Image.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>Writes a 4x3, 2-channel 16 bit image to m_file and closes it.</summary>
        private void MakeImage()
        {
            var scope = new ScopeDescription("scope1", 2, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 4, 3));
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            IPixelWriter2D writer = ((IPixelAccessorFactory)created.ImageContainer.DefaultImage).GetWriter();
            Assert.True(PixelType.UInt16.Info().WriteArray(writer, new Rectangle(0, 0, 4, 3), Pixels, 0, 0, 0, 1));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
        }

        [Fact]
        public void FileOpen_ShowsTheImageInTheActiveViewer_AndReadsItsPixelsBack()
        {
            StartHost();
            MakeImage();

            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));

            ViewerContext viewerContext = BrowserUI.ViewerManager.getActiveViewerContext();
            Document document = viewerContext.getDocument();
            Assert.Equal(Path.GetFullPath(m_file), Path.GetFullPath(document.getFilePath()));
            IImage5D image = viewerContext.getStackViewModel().getScope();
            Assert.Same(document.ImageContainer.DefaultImage, image);
            Assert.Equal(PixelType.UInt16, image.PixelType);

            IPixelReader2D reader = ((IPixelAccessorFactory)image).GetReader();
            var read = (ushort[])image.PixelType.Info().CreateArray(12);
            Rectangle all = new Rectangle(0, 0, 4, 3);
            Assert.True(image.PixelType.Info().ReadArray(reader, all, all, read, 0, 0, 0, 1));
            Assert.Equal(Pixels, read);

            // The viewer holds the document: it closes only once the viewer lets it go.
            Viewer viewer = BrowserUI.ViewerManager.getViewer(viewerContext);
            Assert.True(BrowserUI.ViewerManager.closeViewer(viewer));
            Assert.Null(BrowserUI.ViewerManager.getActiveViewerContext());
            Assert.True(Browser.DocumentHandler.closeDocument(document));
        }

        [Fact]
        public void DeleteScopeCommand_RemovesTheImageSet_AndUndoBringsItBack()
        {
            StartHost();
            var stack = new StackDescription(new ScopeDescription("a", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 2, 2)));
            stack.Scopes.Add(new ScopeDescription("b", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 2, 2)));
            Document document = Browser.DocumentHandler.createDocument(m_file, stack);
            IImage5D removed = document.ImageContainer.GetImage("b");
            IImage5D removedEvent = null;
            document.ScopeRemoved += (s, e) => removedEvent = e.Image;

            Assert.True(Browser.ExecuteCommand(Browser.CommandFactory.getDeleteScopeCommand(document, removed)));
            Assert.Equal(1, document.ImageContainer.ImageCount);
            Assert.Same(removed, removedEvent);

            Assert.True(document.getCommandStack().undo());
            Assert.Equal(2, document.ImageContainer.ImageCount);
            Assert.NotNull(document.ImageContainer.GetImage("b"));
        }

        [Fact]
        public void FileOpen_OfAMissingFile_OpensNoViewer()
        {
            StartHost();

            Assert.ThrowsAny<Exception>(() => BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            Assert.Empty(BrowserUI.ViewerManager.getViewers());
        }
    }
}
