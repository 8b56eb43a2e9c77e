using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysis.integration;
using calnera.analysis.integration.operations.segmentation;
using calnera.analysis.integration.preferences;
using calnera.analysis.segmentation.operations;
using calnera.analysisoperations;
using calnera.analysisoperations.filter;
using calnera.analysisoperations.import;
using calnera.analysis.utils;
using calnera.browser;
using calnera.ImageAbstraction;
using calneraPro;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Analysis.Tests
{
    // A pipeline with the object operations of calnera.analysisoperations after a threshold
    // segmenter, on the analysis core set up as in PipelineFileTests.
    [Collection("AnalysisCore")]
    public class ObjectOperationTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "anahost-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "anaobj-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();
        private readonly PreferencesProvider m_preferences;
        private readonly List<string> m_errors = new List<string>();

        public ObjectOperationTests()
        {
            m_launcher.StartHost(new calnera.vision.launcher.StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.objectstore.integration" } },
                AppDomain.CurrentDomain.BaseDirectory);
            m_preferences = new PreferencesProvider();
            AnalysisCore.Reset();
            AnalysisCore.UseConfiguration(builder =>
            {
                builder.UseAnalysisHost(new AnalysisSiteImpl(new Vision.ProductUsage.DefaultProductUsageLog()));
                builder.UseOperationProviders(new AnalysisExtensionProvider[] { new AnalysisCorePlugin(), new AnalysisSegmentationOperationsPlugin(), new StoreOperationProvider() });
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
            foreach (var part in new[] { m_file, Path.ChangeExtension(m_file, ".objects"), Path.ChangeExtension(m_file, ".cache") })
                File.Delete(part);
        }

        [Fact]
        public void TouchingEdgeFilterKeepsOnlyTheSegmentAwayFromTheImageBorder()
        {
            // One bright square on the left border, one inside.
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32));
            var document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            var pixels = new byte[32 * 32];
            foreach (var square in new[] { new Rectangle(0, 4, 6, 6), new Rectangle(18, 16, 8, 7) })
                for (int y = square.Top; y < square.Bottom; y++)
                    for (int x = square.Left; x < square.Right; x++)
                        pixels[y * 32 + x] = 200;
            Assert.True(document.TryGetImageStack().DefaultScope.WriteChannelData(pixels, new Rectangle(0, 0, 32, 32), 0, 0, 0));

            var pipeline = new Pipeline(new ErrorHandler(m_errors));
            var input = Add(pipeline, "calnera.analysis.selection");
            var selection = (SelectionOperation)input.Operation;
            var image = document.ImageContainer.DefaultImage;
            var settings = SelectionOperationSettings.CreateDefault();
            settings.FilePath = document.FilePath;
            settings.ImageSetId = image.Id;
            settings.Channels = new[] { 0 };
            settings.UpdateFromScope(image);
            selection.Settings = settings;
            Assert.False(input.Configure().IsError);
            var segmenterAdapter = Add(pipeline, "calnera.analysis.segmentation.IntensityThreshold");
            var segmenter = (IntensityThresholdSegmentationOperation)segmenterAdapter.Operation;
            segmenter.Channel = selection.OutputChannels[0];
            segmenter.ThresholdValue = 100;
            Assert.False(segmenterAdapter.Configure().IsError);
            var filterAdapter = Add(pipeline, "calnera.analysis.volume.TouchingEdgeFilter");
            var filter = (TouchingEdgeFilterOperation)filterAdapter.Operation;
            filter.InputPorts[0].SetConnection(segmenter.OutputPorts[0].Extent.ObjectTags[0]);

            Assert.False(filterAdapter.Configure().IsError);
            string kept = filter.OutputPorts[0].Extent.ObjectTags[0].Name;
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pipeline.xml");
            var xml = new System.Xml.XmlDocument();
            new PipelineXml().Save(pipeline, xml, new ErrorHandler(m_errors));
            xml.Save(file);
            try
            {
                var job = new AnalysisPipelineFileJob { PipelineFile = file, DocumentFile = document.FilePath, ReconfigureSelection = true, ErrorHandler = new ErrorHandler(m_errors) };
                Assert.True(job.Run(new NullProgressMonitor()) == AnalysisJobResult.Successful, string.Join("; ", m_errors));
            }
            finally
            {
                File.Delete(file);
            }
            using (var commands = document.GetObjectStoreFactory(true).CreateCommands())
            {
                var ids = commands.GetTagsForName(kept).SelectMany(tag => commands.GetObjectIdsByTagId(tag.Id)).Distinct().ToList();
                var only = Assert.Single(ids);
                Assert.Equal(18, commands.GetObjects().Single(o => o.Id == only).Bounds.X1);
            }
        }

        [Fact]
        public void RenamingATagKeepsWorkingWhenItsImportOutputIsSwitchedOff()
        {
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32));
            var document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            var pipeline = new Pipeline(new ErrorHandler(m_errors));
            var input = Add(pipeline, "calnera.analysis.selection");
            var image = document.ImageContainer.DefaultImage;
            var settings = SelectionOperationSettings.CreateDefault();
            settings.FilePath = document.FilePath;
            settings.ImageSetId = image.Id;
            settings.Channels = new[] { 0 };
            settings.UpdateFromScope(image);
            ((SelectionOperation)input.Operation).Settings = settings;
            Assert.False(input.Configure().IsError);
            var importAdapter = Add(pipeline, ImportObjectOperation.Id);
            var import = (ImportObjectOperation)importAdapter.Operation;
            import.TagsForInput = new[] { "cells" };
            Assert.False(importAdapter.Configure().IsError);
            import.OutputPorts[0].ObjectTags.Single(tag => tag.Name == "cells - Imported").IsActive = false;

            PipelineTagRemapper.RemapTags(pipeline, new Dictionary<string, string> { { "cells", "nuclei" } });

            Assert.Equal(new[] { "nuclei" }, import.TagsForInput);
            Assert.Contains(import.OutputPorts[0].Extent.ObjectTags, tag => tag.SourceObjectTag == "nuclei");
        }

        private static OperationAdapter Add(Pipeline pipeline, string operationId)
        {
            var adapter = new OperationAdapter(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor(operationId));
            pipeline.Add(adapter);
            return adapter;
        }

        private sealed class ErrorHandler : IErrorHandler
        {
            private readonly List<string> m_errors;

            public ErrorHandler(List<string> errors) => m_errors = errors;

            public void HandleWarning(string warning) { }

            public ErrorSolution HandleError(ErrorDescription error)
            {
                m_errors.Add(error.Message);
                return null;
            }
        }
    }
}
