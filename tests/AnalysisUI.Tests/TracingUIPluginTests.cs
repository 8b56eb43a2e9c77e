using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    /// The tracing UI plug-in (100) ships: the started program offers it as an analysis UI
    /// extension, and its settings panel claims the Neurite Tracer of the tracing plug-in (092) and
    /// no other operation.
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
        public void TracingSettingsPanelClaimsTheNeuriteTracer()
        {
            AnalysisCore.Reset();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "AnalysisUI.Tests" } }, AppDomain.CurrentDomain.BaseDirectory);

            var providers = new List<IAnalysisUIExtension>();
            ExtensionHelper.InitExtensions<IAnalysisUIExtension>(AnalysisUIRegistry.ExtensionPointID, providers.Add);
            var tracingUI = Assert.Single(providers, p => p.GetType().FullName == "calnera.analysis.ui.tracing.Plugin");

            var registry = new RecordingRegistry();
            tracingUI.RegisterAnalysisUIExtension(registry);
            var tracer = new OperationAdapter(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.segmentation.NeuronTracer"));
            var threshold = new OperationAdapter(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.segmentation.IntensityThreshold"));
            Assert.Single(registry.Settings, d => d.SupportsOperation(tracer));
            Assert.DoesNotContain(registry.Settings, d => d.SupportsOperation(threshold));
        }

        // Collects what an extension registers (the host's registry builds WPF editors, which Mono lacks).
        private class RecordingRegistry : AnalysisUIRegistry
        {
            public readonly List<IOperationSettingsDescriptor> Settings = new List<IOperationSettingsDescriptor>();
            public override void registerOperationSettings(IOperationSettingsDescriptor descriptor) { Settings.Add(descriptor); }
            public override void RegisterOperationEditorFactory(IOperationEditorFactory factory) { }
            public override IOperationSettingsDescriptor FindOperationSettings(OperationAdapter operationAdapter) { return null; }
            public override ICollection<IOperationSettingsDescriptor> OperationSettings { get { return Settings; } }
            public override ICollection<IOperationEditorFactory> OperationEditorFactories { get { return new IOperationEditorFactory[0]; } }
        }
    }
}
