using System;
using System.IO;
using calnera.analysis;
using calneraPro;
using Xunit;

namespace Analysis.Tests
{
    // The analysis core as the program's start configures it through the analysis integration plug-in.
    [Collection("AnalysisCore")]
    public class AnalysisStartTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "anastart-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            m_launcher.Shutdown();
            AnalysisCore.Reset();
            File.Delete(m_preferencesFile);
        }

        [Fact]
        public void StartedProgramRegistersTheCoreInputOperationBesideThePluginOperations()
        {
            AnalysisCore.Reset();
            m_launcher.StartHost(new calnera.vision.launcher.StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.objectstore.integration", "calnera.analysis.integration" } },
                AppDomain.CurrentDomain.BaseDirectory);

            Assert.NotNull(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.selection"));
            Assert.NotNull(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.segmentation.IntensityThreshold"));
        }
    }
}
