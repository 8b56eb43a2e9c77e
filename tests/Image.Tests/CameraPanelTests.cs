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
    /// The camera panel (WPF, so its view is not built here): the program offers it as the
    /// "4D View Control" palette of the 4D viewer.
    /// </summary>
    [Collection("Host")]
    public class CameraPanelTests : IDisposable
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
    }
}
