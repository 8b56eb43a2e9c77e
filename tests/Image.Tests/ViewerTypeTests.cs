using System;
using System.Drawing;
using System.IO;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace Image.Tests
{
    [Collection("Host")]
    public class ViewerTypeTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "viewer-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "viewer-tests-" + Guid.NewGuid() + ".xml");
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

        [Fact]
        public void OpenedDocument_ShowsInTheHostsStackViewer_AndUnknownTypesAreRefused()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(new ScopeDescription("a", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 2, 2))));
            created.Save();
            Browser.DocumentHandler.closeDocument(created);

            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));

            ViewerContext viewerContext = BrowserUI.ViewerManager.getActiveViewerContext();
            Assert.Equal(ViewerManager.DefaultViewerId, viewerContext.getViewerFactoryId());
            Assert.NotNull(viewerContext.getStackViewModel().getScope());
            Assert.False(Browser.ExecuteCommand(Browser.CommandFactory.getChangeViewerTypeCommand("no.such.viewer", viewerContext)));
            Assert.Equal(ViewerManager.DefaultViewerId, viewerContext.getViewerFactoryId());
        }
    }
}
