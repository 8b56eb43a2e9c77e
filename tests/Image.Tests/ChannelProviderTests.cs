using System;
using System.Drawing;
using System.IO;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.shareui.controls;
using calnera.vision.launcher;
using calneraPro;
using imagecore.interop;
using Xunit;
using Document = calnera.browser.Document;

namespace Image.Tests
{
    /// <summary>The channel list of a viewer follows the channels the viewer shows.</summary>
    [Collection("Host")]
    public class ChannelProviderTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "channels-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "channels-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
            File.Delete(m_preferencesFile);
        }

        [Fact]
        public void ChannelList_FollowsTheChannelsTheViewerShows()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Image.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 3, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 4, 4));
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            ViewerContext viewerContext = BrowserUI.ViewerManager.getActiveViewerContext();
            viewerContext.getStackViewModel().setVisibleChannels(new uint[] { 0, 1, 2 });

            var provider = new ViewerContextChannelProvider(viewerContext) { ShowAllChannelsItem = false };
            Assert.Equal(3, provider.Count);
            int changes = 0;
            provider.ItemsChanged += (s, e) => changes++;

            viewerContext.getStackViewModel().setVisibleChannels(new uint[] { 0, 2 });
            Assert.Equal(2, provider.Count);
            Assert.True(changes > 0);
            provider.Deactivate();
        }
    }
}
