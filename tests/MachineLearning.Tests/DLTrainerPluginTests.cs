using System;
using System.Drawing;
using System.IO;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calneraPro;
using DeepLearningTrainer;
using Xunit;

namespace MachineLearning.Tests
{
    /// <summary>
    /// The deep-learning trainer's plug-in (009) as the started program loads it: its action, enabled
    /// only for the viewer of a writable image document, and the trainer panel it opens are registered
    /// (the panel itself is WPF, which does not run here).
    /// </summary>
    [Collection("Browser")]
    public class DLTrainerPluginTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "dlplugin-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "dlplugin-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            m_launcher.Shutdown();
            File.Delete(m_preferencesFile);
            foreach (string part in new[] { m_file, Path.ChangeExtension(m_file, ".objects"), Path.ChangeExtension(m_file, ".cache") })
                File.Delete(part);
        }

        [Fact]
        public void TrainerActionAndPanelAreRegisteredForAWritableDocument()
        {
            m_launcher.StartHost(new calnera.vision.launcher.StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "MachineLearning.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            UIContributionInfo open = BrowserUI.ActionManager.getAction("deeplearning.actions.OpenTrainerPanel");
            Assert.NotNull(open);
            Assert.False(BrowserUI.ActionManager.isEnabled(open, null));

            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            document.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(document));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            ViewerContext context = BrowserUI.ViewerManager.getActiveViewerContext();
            Assert.True(BrowserUI.ActionManager.isEnabled(open, context));

            Assert.IsType<FormsViewPanelDescriptor>(BrowserUI.ViewPanelRegistry.getPanel(FormsViewPanelDescriptor.VIEWPANEL_ID));
        }
    }
}
