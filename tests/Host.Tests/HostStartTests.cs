using System;
using System.IO;
using System.Linq;
using calnera;
using calnera.browser;
using calnera.browser.preferences;
using calnera.browser.runtime;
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
