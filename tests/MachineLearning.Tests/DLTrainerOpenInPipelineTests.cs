using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using calnera;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysis.operations.dl;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace MachineLearning.Tests
{
    /// <summary>
    /// The pipeline template of the trainer's "Open in Pipeline" (009, read by DLController.GetXml when
    /// the document has no such pipeline yet). GetXml itself can't run here: the trainer's view model
    /// holds WPF types (its channels' brushes, its classes' colours) that Mono can't load. So the
    /// template is checked for the nodes GetXml fills, loaded as a pipeline, given what GetXml gives
    /// it (the open image, the training's channel and ONNX model), and run as a batch analysis.
    /// </summary>
    [Collection("Browser")]
    public class DLTrainerOpenInPipelineTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "dlopen-" + Guid.NewGuid().ToString("N"));
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public DLTrainerOpenInPipelineTests() => Directory.CreateDirectory(m_folder);

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            m_launcher.Shutdown();
            AnalysisCore.Reset();
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void TemplatePipelineRunsAsABatchAnalysisWithTheTrainingsModel()
        {
            AnalysisCore.Reset();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = Path.Combine(m_folder, "prefs.xml"), EnabledPlugins = new[] { "calnera.objectstore.integration", "calnera.analysis.integration", "calnera.analysis.operations.dl" } },
                AppDomain.CurrentDomain.BaseDirectory);
            string model = Path.Combine(m_folder, "fg.onnx");
            new TinyOnnxModel().Input("image", null, 1, 64, 64).Node("Identity", new[] { "image" }, "foreground").Output("foreground", null, 1, 64, 64).Save(model);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 64, 64));
            Document document = Browser.DocumentHandler.createDocument(Path.Combine(m_folder, "two.sis"), new StackDescription(scope));
            var pixels = new byte[64 * 64];
            foreach (var square in new[] { new Rectangle(6, 6, 10, 10), new Rectangle(36, 30, 14, 12) })
                for (int y = square.Top; y < square.Bottom; y++)
                    for (int x = square.Left; x < square.Right; x++)
                        pixels[y * 64 + x] = 230;
            Assert.True(document.TryGetImageStack().DefaultScope.WriteChannelData(pixels, new Rectangle(0, 0, 64, 64), 0, 0, 0));
            var image = document.ImageContainer.DefaultImage;

            // the nodes GetXml fills; without the segmenter's settings it would read the template again, without end
            string template = DeepLearningTrainer.Properties.Resources.DLSegmenter;
            var xml = new XmlDocument();
            xml.LoadXml(template);
            Assert.NotNull(xml.SelectSingleNode("pipeline/operations/operation[@type-id='calnera.analysis.selection']/settings"));
            Assert.NotNull(xml.SelectSingleNode("pipeline/operations/operation[@type-id='calnera.analysis.segmentation.DLSegmentationOperation']/settings"));
            Assert.NotNull(xml.SelectSingleNode("pipeline/operations/operation[@type-id='calnera.analysis.segmentation.DLSegmentationOperation']/inputs"));

            var errors = new RecordingErrorHandler();
            var pipeline = new Pipeline(errors);
            new PipelineXml().LoadXml(pipeline, template, errors);
            Assert.Empty(errors.Messages);
            Assert.Equal(new[] { "calnera.analysis.selection1", "calnera.analysis.segmentation.DLSegmentationOperation1", "calnera.analysis.store.StoreObjects1" }, pipeline.Items.Select(o => o.Identifier));
            var selection = (SelectionOperation)pipeline[0].Operation;
            var settings = selection.Settings;
            settings.SelectionHint = SelectionHint.Custom;
            settings.FilePath = document.FilePath;
            settings.ImageSetId = image.Id;
            settings.Channels = new[] { 0 };
            selection.Settings = settings;
            pipeline.ConfigureAll();
            var segmenter = (DLSegmentationOperation)pipeline[1].Operation;
            segmenter.Channels = new[] { selection.OutputChannels[0] };
            segmenter.ModelFilePath = model;

            var job = new BatchAnalysisJob { Item = new BatchAnalysisItem(document.FilePath, image.Id, image.Name), ErrorHandler = errors };
            job.Pipeline = pipeline;
            Assert.Equal(AnalysisJobResult.Successful, job.Run(new NullProgressMonitor()));

            using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
                Assert.Equal(2, commands.GetObjects().Count(o => o is calnera.objectstore.SegmentObject));
        }

        private sealed class RecordingErrorHandler : IErrorHandler
        {
            public List<string> Messages { get; } = new List<string>();

            public void HandleWarning(string warning) => Messages.Add(warning);

            public ErrorSolution HandleError(ErrorDescription error)
            {
                Messages.Add(error.MainInstruction + " " + error.Details);
                return null;
            }
        }
    }
}
