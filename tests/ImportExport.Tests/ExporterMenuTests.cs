using System;
using System.IO;
using System.Linq;
using calnera;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace ImportExport.Tests
{
    /// <summary>The program's start puts the exporters of the plug-ins it ships into its export menu.</summary>
    public class ExporterMenuTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "export-menu-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            m_launcher.Shutdown();
            File.Delete(m_preferencesFile);
        }

        [Fact]
        public void Start_ListsTheTiffAndCziExportersOfTheGenericExporterPlugin()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.browser.GenericExporter" } },
                AppDomain.CurrentDomain.BaseDirectory);

            string[] labels = BrowserUI.ExporterRegistry.getExporters().Select(e => e.ToString()).ToArray();

            Assert.Contains("TIFF Exporter", labels);
            Assert.Contains("CZI Exporter", labels);
        }
    }
}
