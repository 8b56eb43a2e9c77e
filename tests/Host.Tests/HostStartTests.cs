using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.preferences;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace Host.Tests
{
    [Collection("Host")]
    public class HostStartTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "host-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            m_launcher.Shutdown();
            File.Delete(m_preferencesFile);
        }

        private void StartHost()
        {
            // The test assembly's own plug-ins stay out; the program's folder is this folder.
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Host.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
        }

        [Fact]
        public void StartFindsTheScalebarPluginThroughItsExtensionPoint()
        {
            StartHost();

            var extensions = Browser.ExtensionRegistry.getExtensionPoint(ExtensionPoints.PreferencePages).getExtensions();

            Assert.Contains(extensions, e => e.GetType().FullName == "calnera.browser.scalebar.Plugin");
            Assert.Contains(BrowserUI.PreferencePageRegistry.getPreferencePages(), p => p.getPreferencePagePath() == "Viewers/Scalebar");
        }

        [Fact]
        public void ExportSegmentsToLabeledImages_OnAFreshPreferencesFile_OpensItsDialog()
        {
            StartHost();
            string file = Path.ChangeExtension(m_preferencesFile, ".sis");
            Document created = Browser.DocumentHandler.createDocument(file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 4, 3))));
            created.Save();
            Browser.DocumentHandler.closeDocument(created);
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, file));
            ViewerContext context = BrowserUI.ViewerManager.getActiveViewerContext();
            string shown = null;
            EventHandler close = (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => { shown = f.Text; f.Close(); });
            Application.Idle += close;
            try
            {
                Assert.True(BrowserUI.ActionManager.runAction("objectstoreui.actions.ExportObjectsToLabeledImage", context));
            }
            finally
            {
                Application.Idle -= close;
            }
            Assert.Equal("Export Segments to Labeled Images", shown);
            BrowserUI.ViewerManager.closeViewer(BrowserUI.ViewerManager.getActiveViewer());
            foreach (Document open in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(open);
            File.Delete(file);
        }

        [Fact]
        public void TheGradientRegistryIsAnApplicationService()
        {
            StartHost();

            Assert.Same(Browser.GradientRegistry, Browser.GetApplicationService<calnera.browser.gradients.IGradientRegistry>());
        }

        [Fact]
        public void ScalebarPageAppliesIntoThePreferencesFile()
        {
            StartHost();
            PreferencePage page = BrowserUI.PreferencePageRegistry.findPreferencePage("Viewers/Scalebar");
            Assert.Equal("Viewers/Scalebar", page.getPreferencePagePath());

            page.getPreferencePageControl();
            page.onPreferencePageApply();
            page.onPreferencePageClose();

            // A fresh service reads what the page stored: the defaults, written by Apply.
            IPreferencesNode stored = new FilePreferencesService(m_preferencesFile).getPreferencesRootNode("com.calnera.browser.plugin.scalebar");
            Assert.Equal((int)calnera.browser.scalebar.ScalebarPosition.BOTTOM_RIGHT, stored.getInt32("Position", -1));
            Assert.Equal("mm", stored.getString("FixedSymbol", null));
        }
    }
}
