using System;
using System.Collections.Generic;
using System.IO;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.browser.runtime;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// The tracing UI plug-in (100) ships: the started program offers it to the analysis UI registry
    /// as an extension. (Its registration builds the WPF-based editors of the spine tracer and the
    /// trace-to-segment conversion, which Mono cannot load: no PresentationFramework.)
    /// </summary>
    [Collection("Host")]
    public class TracingUIPluginTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "tracingui-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            m_launcher.Shutdown();
            AnalysisCore.Reset();
            File.Delete(m_preferencesFile);
        }

        [Fact]
        public void TheProgramFindsTheTracingUIAmongItsAnalysisUIExtensions()
        {
            AnalysisCore.Reset();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "AnalysisUI.Tests" } }, AppDomain.CurrentDomain.BaseDirectory);

            var providers = new List<IAnalysisUIExtension>();
            ExtensionHelper.InitExtensions<IAnalysisUIExtension>(AnalysisUIRegistry.ExtensionPointID, providers.Add);
            Assert.Single(providers, p => p.GetType().FullName == "calnera.analysis.ui.tracing.Plugin");
        }
    }
}
