using System;
using System.IO;
using System.Linq;
using calnera;
using calnera.browser;
using calnera.browser.preferences;
using calnera.eve.support;
using calnera.eveviewer.preferences;
using calnera.eveviewer.profiling;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace Eve.Tests
{
    /// <summary>The 4D viewer's palettes and preference pages in the started program.</summary>
    public class PalettesPreferencesTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "eve-prefs-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public PalettesPreferencesTests()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Eve.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
        }

        public void Dispose()
        {
            m_launcher.Shutdown();
            File.Delete(m_preferencesFile);
        }

        [Fact]
        public void RenderLightAndClippingPalettesAreRegisteredAsFourDViewerPanels()
        {
            var panels = BrowserUI.PaletteManager.getPanels().Where(p => p.Category == "4D Viewer").Select(p => p.id).ToArray();

            Assert.Contains("eveviewer.palette.clipping", panels);
            Assert.Contains("eveviewer.palette.light_projection", panels);
            Assert.Contains("objectstoreui.palette.objectsettings", panels);
        }

        [Fact]
        public void RenderSettingsPageAppliesAndItsAccumulationCountIsKeptInItsRange()
        {
            PreferencePage page = BrowserUI.PreferencePageRegistry.findPreferencePage("Viewers/4D Viewer/Render Settings");
            Assert.NotNull(page.getPreferencePageControl());
            page.onPreferencePageApply();
            page.onPreferencePageClose();

            EvePreferences.MaxAccumulationCount = 40;

            Assert.Equal(25, EvePreferences.MaxAccumulationCount);
            EvePreferences.MaxAccumulationCount = -3;
            Assert.Equal(0, EvePreferences.MaxAccumulationCount);
        }

        [Fact]
        public void JsonTraceProfilingWritesItsTraceFileWhenTheLastViewerCloses()
        {
            EvePreferences.PerformaceProfiling = "jsontrace";
            var manager = new ProfilingManager();
            manager.ViewModelAdded();
            EveProfiler.Instance.Step("load").Dispose();
            var before = Directory.GetFiles(Path.GetTempPath(), "TRACE_*.json");

            manager.ViewModelRemoved();

            File.Delete(Assert.Single(Directory.GetFiles(Path.GetTempPath(), "TRACE_*.json").Except(before)));
        }
    }
}
