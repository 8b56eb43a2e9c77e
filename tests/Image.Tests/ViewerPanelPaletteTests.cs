using System;
using System.IO;
using calnera;
using calnera.browser;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace Image.Tests
{
    /// <summary>
    /// The camera and opacity panels (WPF, so their views are not built here): the program offers
    /// them as palettes of the 4D viewer.
    /// </summary>
    [Collection("Host")]
    public class ViewerPanelPaletteTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "camera-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            m_launcher.Shutdown();
            File.Delete(m_preferencesFile);
        }

        [Fact]
        public void CameraPanel_IsThe4DViewControlPaletteOfThe4DViewer()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Image.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);

            PanelDescriptor panel = BrowserUI.PaletteManager.getPanel("camerapanel.ui");
            Assert.NotNull(panel);
            Assert.Equal("4D View Control", panel.label);
            Assert.Equal("4D Viewer", panel.Category);
        }

        [Fact]
        public void OpacityPanel_IsThe4DOpacitySettingsPaletteOfThe4DViewer_OutsideVR()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Image.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            Assert.False(Browser.Product.IsVR);

            PanelDescriptor panel = BrowserUI.PaletteManager.getPanel("eveviewer.palette.channels");
            Assert.NotNull(panel);
            Assert.Equal("4D Opacity Settings", panel.label);
            Assert.Equal("4D Viewer", panel.Category);
            Assert.Null(BrowserUI.PaletteManager.getPanel("calnera.browser.opacity.OpacityPalette"));
        }
    }
}
