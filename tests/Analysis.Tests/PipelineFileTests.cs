using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Xml;
using calnera.analysis.impl;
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
        private readonly List<string> m_files = new List<string>();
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
            foreach (var file in m_files)
                foreach (var part in new[] { file, Path.ChangeExtension(file, ".objects"), Path.ChangeExtension(file, ".cache") })
                    File.Delete(part);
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

        [Fact]
        public void ThresholdPipelineFileRunsOnADocumentAndStoresItsObjects()
        {
            var image = CreateDocumentWithTwoBlobs();
            var pipeline = ThresholdPipeline(image, channel: 0, threshold: 100);
            var file = Save(pipeline);
            try
            {
                var job = new AnalysisPipelineFileJob { PipelineFile = file, DocumentFile = image.FilePath, ReconfigureSelection = true, ErrorHandler = m_errors };

                Assert.Equal(AnalysisJobResult.Successful, job.Run(new NullProgressMonitor()));

                Assert.Empty(m_errors.Errors);
                using (var commands = image.GetObjectStoreFactory(true).CreateCommands())
                {
                    var objects = commands.GetObjects().ToList();
                    Assert.Equal(2, objects.Count);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void RunnerStopsWhenTheInputNamesAChannelTheImageLacks()
        {
            var image = CreateDocumentWithTwoBlobs();
            var pipeline = ThresholdPipeline(image, channel: 0, threshold: 100);
            var selection = (SelectionOperation)pipeline[0].Operation;
            var settings = selection.Settings;
            settings.Channels = new[] { 3 };
            selection.Settings = settings;

            var result = new PipelineRunner { ErrorHandler = m_errors }.RunPipeline(pipeline, new NullProgressMonitor());

            Assert.Equal(AnalysisJobResult.Failed, result);
            Assert.Contains(m_errors.Errors, e => e.Contains("invalid channel"));
        }

        [Fact]
        public void ImageSetOpenedForWritingOverACropReadsTheCroppedRegion()
        {
            var document = CreateDocumentWithTwoBlobs();
            var image = document.ImageContainer.DefaultImage;
            var extent = new Extent(image);
            var cropped = extent.CroppedBounds;
            cropped.X1 = 16;
            extent.CroppedBounds = cropped;
            var storage = StorageFactory.InternalCreateVoxelStorage(new VoxelStorageCreateParams { DocumentName = document.FilePath, SourceScopeID = image.Id, Mode = VoxelStorageCreateMode.OpenForWrite }, extent);
            try
            {
                var read = new byte[16 * 32];
                storage.ReadZoomedChannel(new Rectangle(0, 0, 16, 32), new Rectangle(0, 0, 16, 32), read, 0, 0, 0, extent.Channels[0]);

                // Image x 18, y 16 lies in the second square; image x 20, y 4 is dark ground.
                Assert.Equal(200, read[16 * 16 + 2]);
                Assert.Equal(0, read[4 * 16 + 4]);
            }
            finally
            {
                storage.Close(m_errors, false, false, new NullProgressMonitor());
            }
        }

        // A one-channel 8-bit image (the input region must be larger than 16 pixels a side) with two
        // bright squares on a dark ground.
        private Document CreateDocumentWithTwoBlobs()
        {
            var file = Path.Combine(Path.GetTempPath(), "anaimg-" + Guid.NewGuid().ToString("N") + ".sis");
            m_files.Add(file);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32));
            var document = Browser.DocumentHandler.createDocument(file, new StackDescription(scope));
            var pixels = new byte[32 * 32];
            foreach (var square in new[] { new Rectangle(4, 4, 6, 6), new Rectangle(18, 16, 8, 7) })
                for (int y = square.Top; y < square.Bottom; y++)
                    for (int x = square.Left; x < square.Right; x++)
                        pixels[y * 32 + x] = 200;
            Assert.True(document.TryGetImageStack().DefaultScope.WriteChannelData(pixels, new Rectangle(0, 0, 32, 32), 0, 0, 0));
            return document;
        }

        // Input ROI on the document's image, then the threshold segmenter on its first channel,
        // set up as the pipeline file job sets up the input of a document.
        private Pipeline ThresholdPipeline(Document document, int channel, double threshold)
        {
            var pipeline = new Pipeline(m_errors);
            var input = Add(pipeline, InputId);
            var selection = (SelectionOperation)input.Operation;
            var image = document.ImageContainer.DefaultImage;
            var settings = SelectionOperationSettings.CreateDefault();
            settings.FilePath = document.FilePath;
            settings.ImageSetId = image.Id;
            settings.Channels = new[] { channel };
            settings.UpdateFromScope(image);
            selection.Settings = settings;
            var configured = input.Configure();
            Assert.False(configured.IsError, configured.Message);

            var segmenter = (IntensityThresholdSegmentationOperation)Add(pipeline, SegmenterId).Operation;
            segmenter.Channel = selection.OutputChannels[0];
            segmenter.ThresholdValue = threshold;
            return pipeline;
        }

        private string Save(Pipeline pipeline)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pipeline.xml");
            var xml = new XmlDocument();
            new PipelineXml().Save(pipeline, xml, m_errors);
            xml.Save(file);
            return file;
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
