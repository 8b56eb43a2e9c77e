using System;
using System.Drawing;
using System.IO;
using calnera;
using calnera.browser;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace Image.Tests
{
    /// <summary>A plug-in of this test assembly that contributes the 2D viewer type.</summary>
    public class TestViewerPlugin : IPlugin, IViewerProvider
    {
        public object getExtensionObject(string extensionPointId) => this;

        public void registerViewerFactories(ViewerFactoryRegistry registry) => registry.registerViewerFactory(new TestViewerFactory());

        private class TestViewerFactory : ViewerFactory
        {
            public TestViewerFactory()
            {
                Id = ViewerManager.DefaultViewerId;
                Label = "2D";
            }

            public override ViewModel createViewModel(ViewModelEventHandler handler) => new StackViewModel(handler);

            public override ViewerControl createViewerControl(ViewerContext viewerContext) => null;
        }
    }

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
        public void OpenedDocument_ShowsInThePluginsDefaultViewerType_AndUnknownTypesAreRefused()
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
