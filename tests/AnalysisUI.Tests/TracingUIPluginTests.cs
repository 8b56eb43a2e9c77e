using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using calnera;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysis.tracing.neuronTracer;
using calnera.analysis.ui;
using calnera.analysis.ui.tracing.neuronTracer;
using calnera.browser;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// The tracing UI plug-in (100) ships: the started program offers it to the analysis UI registry
    /// as an extension (its registration builds the WPF-based editors of the spine tracer and the
    /// trace-to-segment conversion, which Mono cannot load: no PresentationFramework); and its
    /// automatic threshold job for the Neurite Tracer runs on the open document.
    /// </summary>
    [Collection("Host")]
    public class TracingUIPluginTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "tracingui-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        private readonly string m_file = Path.Combine(Path.GetTempPath(), "tracingui-" + Guid.NewGuid().ToString("N") + ".sis");

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            File.Delete(m_file);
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

        [Fact]
        public void AutoThresholdOfTheNeuriteTracerLiesBetweenBackgroundAndNeurite()
        {
            AnalysisCore.Reset();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "AnalysisUI.Tests" } }, AppDomain.CurrentDomain.BaseDirectory);
            // A bright cross-shaped neurite (200 to 220) on a dark ground (10 to 30), opened in a viewer.
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32));
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            var pixels = new byte[32 * 32];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = (byte)((i % 32 == 16 || i / 32 == 16 ? 200 : 10) + (i * 7) % 21);
            Assert.True(created.TryGetImageStack().DefaultScope.WriteChannelData(pixels, new Rectangle(0, 0, 32, 32), 0, 0, 0));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            ViewerContext context = BrowserUI.ViewerManager.getActiveViewerContext();
            Document document = context.getDocument();

            var pipeline = new Pipeline(new NullErrorHandler());
            var input = new OperationAdapter(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.selection"));
            pipeline.Add(input);
            var selection = (SelectionOperation)input.Operation;
            var settings = SelectionOperationSettings.CreateDefault();
            settings.FilePath = document.FilePath;
            settings.ImageSetId = document.ImageContainer.DefaultImage.Id;
            settings.Channels = new[] { 0 };
            settings.UpdateFromScope(document.ImageContainer.DefaultImage);
            selection.Settings = settings;
            Assert.False(input.Configure().IsError);
            var tracerAdapter = new OperationAdapter(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor(TracingSegmenter.Id));
            pipeline.Add(tracerAdapter);
            var tracer = (TracingSegmenter)tracerAdapter.Operation;
            tracer.Channel = selection.OutputChannels[0];
            Assert.False(tracerAdapter.Configure().IsError);

            // The settings panel's "auto" button for the threshold of the threshold-based
            // reconstructor: a histogram of the channel, no compute device needed.
            var job = new App2ThresholdCalculatorJob(tracer, context);
            Assert.Equal(calnera.browser.jobs.JobResult.SUCCESS, job.run(new NullProgressMonitor()));
            Assert.InRange(job.Threshold, 31, 199);
        }
    }
}
