using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using calnera;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysis.segmentation.operations;
using calnera.analysisoperations;
using calnera.analysisoperations.aggregatefeatures;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.vision.launcher;
using calneraPro;
using Remote.Servers.StandIn;
using Xunit;
using Document = calnera.browser.Document;
using PixelType = calnera.ImageAbstraction.PixelType;

namespace Remote.Tests
{
    /// <summary>
    /// A batch run of a pipeline file whose Aggregate Features operation names the aggregation
    /// server's address (RestURL) upserts the run, its features and region, then the statistics.
    /// The operation stands behind the object aggregation licence, so the test registers it itself.
    /// </summary>
    [Collection("Browser statics")]
    public class BatchAggregationTests : IDisposable
    {
        private readonly string m_preferences = Path.Combine(Path.GetTempPath(), "batch-agg-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly string m_image = Path.Combine(Path.GetTempPath(), "batch-agg-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_pipeline = Path.Combine(Path.GetTempPath(), "batch-agg-" + Guid.NewGuid().ToString("N") + ".pipeline.xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            m_launcher.Shutdown();
            foreach (var file in new[] { m_preferences, m_image, Path.ChangeExtension(m_image, ".objects"), Path.ChangeExtension(m_image, ".cache"), m_pipeline })
                File.Delete(file);
        }

        [Fact]
        public void Batch_run_upserts_the_aggregated_features_to_the_server()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferences, DisabledPlugins = new[] { "Remote.Tests" } }, AppDomain.CurrentDomain.BaseDirectory);
            new AggregationOperationProvider().RegisterAnalysisExtensions(AnalysisCore.AnalysisExtensionRegistry);
            using (var server = new AggregationServerStandIn())
            {
                // A one-channel image with two bright squares on a dark ground.
                var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32));
                Document document = Browser.DocumentHandler.createDocument(m_image, new StackDescription(scope));
                var pixels = new byte[32 * 32];
                foreach (var square in new[] { new Rectangle(4, 4, 6, 6), new Rectangle(18, 16, 8, 7) })
                    for (int y = square.Top; y < square.Bottom; y++)
                        for (int x = square.Left; x < square.Right; x++)
                            pixels[y * 32 + x] = 200;
                Assert.True(document.TryGetImageStack().DefaultScope.WriteChannelData(pixels, new Rectangle(0, 0, 32, 32), 0, 0, 0));
                var image = document.ImageContainer.DefaultImage;

                // Input, threshold segmenter, and the object count aggregated to the server.
                var errors = new NullErrorHandler();
                var pipeline = new Pipeline(errors) { Id = "batch-agg" };
                var input = Add(pipeline, "calnera.analysis.selection");
                var selection = (SelectionOperation)input.Operation;
                var settings = SelectionOperationSettings.CreateDefault();
                settings.FilePath = document.FilePath;
                settings.ImageSetId = image.Id;
                settings.Channels = new[] { 0 };
                settings.UpdateFromScope(image);
                selection.Settings = settings;
                input.Configure();
                var segmenter = (IntensityThresholdSegmentationOperation)Add(pipeline, "calnera.analysis.segmentation.IntensityThreshold").Operation;
                segmenter.Channel = selection.OutputChannels[0];
                segmenter.ThresholdValue = 100;
                var aggregate = (AggregateFeaturesOperation)Add(pipeline, AggregateFeaturesOperation.Id).Operation;
                pipeline.ConfigureAll();
                var tag = StorageFactory.FindObjectTags(aggregate.GetPrimaryInputPort()).First();
                aggregate.Features = new[] { new AggregateFeatureInfo { Tag = new ObjectTagInfo { Id = tag.Id, Name = tag.Name }, FeatureId = IdFeatureDescriptor.ID, Value = IdFeature.IdMemberName } };
                aggregate.RestURL = server.BaseAddress;
                var xml = new XmlDocument();
                new PipelineXml().Save(pipeline, xml, errors);
                xml.Save(m_pipeline);

                var job = new BatchAnalysisJob { Item = new BatchAnalysisItem(document.FilePath, image.Id, image.Name), ErrorHandler = errors };
                job.SetPipelineFile(m_pipeline);

                Assert.Equal(AnalysisJobResult.Successful, job.Run(new NullProgressMonitor()));
                var store = Assert.Single(server.Paths).Value;
                Assert.Equal(new[] { ("id", "Id") }, store.Features.Keys.ToArray());
                var row = Assert.Single(store.Statistics);
                Assert.Equal(2, (long)row["count"]);
            }
        }

        private static OperationAdapter Add(Pipeline pipeline, string operationId)
        {
            var adapter = new OperationAdapter(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor(operationId));
            pipeline.Add(adapter);
            return adapter;
        }
    }
}
