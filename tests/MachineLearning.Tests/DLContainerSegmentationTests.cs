using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using calnera;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysis.integration;
using calnera.analysis.integration.preferences;
using calnera.analysis.operations.dl;
using calnera.browser;
using calnera.ImageAbstraction;
using calneraPro;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace MachineLearning.Tests
{
    // The deep-learning segmenter set to an AI model of the model store: without AI model support
    // (no Docker engine, no store) it refuses before any container is asked for.
    [Collection("Browser")] // the host sets Browser.LocationService, which the SAM tests set for themselves
    public class DLContainerSegmentationTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "mlhost-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "mldl-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();
        private readonly PreferencesProvider m_preferences;

        public DLContainerSegmentationTests()
        {
            m_launcher.StartHost(new calnera.vision.launcher.StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.objectstore.integration" } },
                AppDomain.CurrentDomain.BaseDirectory);
            m_preferences = new PreferencesProvider();
            AnalysisCore.Reset();
            AnalysisCore.UseConfiguration(builder =>
            {
                builder.UseAnalysisHost(new AnalysisSiteImpl(new Vision.ProductUsage.DefaultProductUsageLog()));
                builder.UseOperationProviders(new AnalysisExtensionProvider[] { new AnalysisCorePlugin(), new calnera.analysis.operations.AnalysisDLOperationProvider() });
                builder.UseLoggerFactory(NullLoggerFactory.Instance);
                builder.UsePreferences(m_preferences);
            });
        }

        public void Dispose()
        {
            AnalysisCore.Reset();
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            m_launcher.Shutdown();
            File.Delete(m_preferencesFile);
            foreach (var part in new[] { m_file, Path.ChangeExtension(m_file, ".objects"), Path.ChangeExtension(m_file, ".cache") })
                File.Delete(part);
        }

        [Fact]
        public void AiModelSegmentationIsRefusedWithoutTheModelServices()
        {
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32));
            var document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            var pipeline = new Pipeline(null);
            var input = Add(pipeline, "calnera.analysis.selection");
            var selection = (SelectionOperation)input.Operation;
            var settings = SelectionOperationSettings.CreateDefault();
            settings.FilePath = document.FilePath;
            settings.ImageSetId = document.ImageContainer.DefaultImage.Id;
            settings.Channels = new[] { 0 };
            settings.UpdateFromScope(document.ImageContainer.DefaultImage);
            selection.Settings = settings;
            Assert.False(input.Configure().IsError);

            var adapter = Add(pipeline, "calnera.analysis.segmentation.DLSegmentationOperation");
            var segmenter = (DLSegmentationOperation)adapter.Operation;
            segmenter.Channels = new[] { selection.OutputChannels[0] };

            // Without a model the store path asks for one first.
            segmenter.ModelType = DLModelTypes.ContainerInstance;
            Assert.Equal("Select a valid model", segmenter.Configure().Message);

            segmenter.ModelId = Guid.NewGuid();
            var result = segmenter.Configure();
            Assert.True(result.IsError);
            Assert.StartsWith("AI model services cannot be reached", result.Message);
        }

        private static OperationAdapter Add(Pipeline pipeline, string operationId)
        {
            var adapter = new OperationAdapter(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor(operationId));
            pipeline.Add(adapter);
            return adapter;
        }
    }
}
