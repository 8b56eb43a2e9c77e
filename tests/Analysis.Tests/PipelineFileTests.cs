using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.integration;
using calnera.analysis.integration.operations.segmentation;
using calnera.analysis.integration.preferences;
using calnera;
using calnera.browser;
using calneraPro;
using Microsoft.Extensions.Logging.Abstractions;
using calnera.analysis.segmentation.operations;
using calnera.ImageAbstraction;
using Xunit;

namespace Analysis.Tests
{
    // The analysis core set up as the integration's start service sets it up (host site,
    // preferences, the providers of the core and segmentation plug-ins; meshing waits on the mesh
    // service), on the program's host started with the object store plug-in.
    [Collection("AnalysisCore")]
    public class PipelineFileTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "anahost-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();
        private readonly PreferencesProvider m_preferences;
        private const string InputId = "calnera.analysis.selection";
        private const string SegmenterId = "calnera.analysis.segmentation.IntensityThreshold";

        private readonly RecordingErrorHandler m_errors = new RecordingErrorHandler();

        public PipelineFileTests()
        {
            m_launcher.StartHost(new calnera.vision.launcher.StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.objectstore.integration" } },
                AppDomain.CurrentDomain.BaseDirectory);
            m_preferences = new PreferencesProvider();
            AnalysisCore.Reset();
            AnalysisCore.UseConfiguration(builder =>
            {
                builder.UseAnalysisHost(new AnalysisSiteImpl(new Vision.ProductUsage.DefaultProductUsageLog()));
                builder.UseOperationProviders(new AnalysisExtensionProvider[] { new AnalysisCorePlugin(), new AnalysisSegmentationOperationsPlugin() });
                builder.UseLoggerFactory(NullLoggerFactory.Instance);
                builder.UsePreferences(m_preferences);
            });
        }

        public void Dispose()
        {
            AnalysisCore.Reset();
            m_preferences.ApplyChanges();
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            m_launcher.Shutdown();
            File.Delete(m_preferencesFile);
        }

        [Fact]
        public void ThresholdSegmenterPipelineIsSavedToItsFileAndLoadedBack()
        {
            var pipeline = new Pipeline(m_errors);
            var input = Add(pipeline, InputId);
            var segmenter = (IntensityThresholdSegmentationOperation)Add(pipeline, SegmenterId).Operation;
            segmenter.Channel = new InputId(input.Identifier + ".DAPI");
            segmenter.LowerThresholdValue = 42;

            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pipeline.xml");
            try
            {
                var xml = new XmlDocument();
                new PipelineXml().Save(pipeline, xml, m_errors);
                xml.Save(file);

                var loaded = new Pipeline(m_errors);
                new PipelineXml().LoadFile(loaded, file, m_errors);

                Assert.Equal(new[] { InputId, SegmenterId }, loaded.Items.Select(a => a.OperationDescriptor.Identifier));
                var loadedSegmenter = (IntensityThresholdSegmentationOperation)loaded[1].Operation;
                Assert.Equal(42, loadedSegmenter.LowerThresholdValue);
                Assert.Equal(input.Identifier + ".DAPI", loadedSegmenter.Channel.Id);
                Assert.Empty(m_errors.Errors);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void RunnerStopsWithAnErrorAtASegmenterWithoutInput()
        {
            var pipeline = new Pipeline(m_errors);
            Add(pipeline, SegmenterId);

            var result = new PipelineRunner { ErrorHandler = m_errors }.RunPipeline(pipeline, new NullProgressMonitor());

            Assert.Equal(AnalysisJobResult.Failed, result);
            Assert.Single(m_errors.Errors);
        }

        private static OperationAdapter Add(Pipeline pipeline, string operationId)
        {
            var adapter = new OperationAdapter(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor(operationId));
            pipeline.Add(adapter);
            return adapter;
        }

        private sealed class RecordingErrorHandler : IErrorHandler
        {
            public List<string> Errors { get; } = new List<string>();

            public void HandleWarning(string warning) { }

            public ErrorSolution HandleError(ErrorDescription error)
            {
                Errors.Add(error.Message);
                return null;
            }
        }
    }
}
