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
    /// The analysis operations UI plug-in (027) ships: the started program offers it to the analysis
    /// UI registry as an extension.
    /// </summary>
    [Collection("Host")]
    public class AnalysisOperationsUIPluginTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "anaopsui-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            m_launcher.Shutdown();
            AnalysisCore.Reset();
            File.Delete(m_preferencesFile);
        }

        [Fact]
        public void TheProgramFindsThePluginAmongItsAnalysisUIExtensions()
        {
            AnalysisCore.Reset();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "AnalysisUI.Tests" } }, AppDomain.CurrentDomain.BaseDirectory);

            // The analysis UI registry hands every extension of its extension point over for
            // registration; the plug-in is one of them. (Its registration itself builds WPF editors,
            // which Mono cannot load: no PresentationFramework.)
            var providers = new List<IAnalysisUIExtension>();
            ExtensionHelper.InitExtensions<IAnalysisUIExtension>(AnalysisUIRegistry.ExtensionPointID, providers.Add);
            Assert.Single(providers, p => p.GetType().FullName == "analysis.operations.ui.AnalysisOperationsUICS");
        }
    }
}
