using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using calnera;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysis.operations.dl;
using calnera.analysisoperations.store;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace MachineLearning.Tests
{
    // A batch run of a pipeline file holding the deep-learning segmenter as the started program
    // registers it, with a plain ONNX model run by the ONNX runtime: the objects it finds are stored.
    [Collection("Browser")]
    public class DLSegmentationBatchTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "dlbatch-" + Guid.NewGuid().ToString("N"));
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public DLSegmentationBatchTests() => Directory.CreateDirectory(m_folder);

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            m_launcher.Shutdown();
            AnalysisCore.Reset();
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void BatchRunOfAnOnnxSegmentationStoresTheObjectsItFinds()
        {
            AnalysisCore.Reset();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = Path.Combine(m_folder, "prefs.xml"), EnabledPlugins = new[] { "calnera.objectstore.integration", "calnera.analysis.integration", "calnera.analysis.operations.dl" } },
                AppDomain.CurrentDomain.BaseDirectory);
            // The foreground score is the normalised intensity.
            string model = Path.Combine(m_folder, "fg.onnx");
            new TinyOnnxModel().Input("image", null, 1, 64, 64).Node("Identity", new[] { "image" }, "foreground").Output("foreground", null, 1, 64, 64).Save(model);
            string file = Path.Combine(m_folder, "two.sis");
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 64, 64));
            Document document = Browser.DocumentHandler.createDocument(file, new StackDescription(scope));
            var pixels = new byte[64 * 64];
            foreach (var square in new[] { new Rectangle(6, 6, 10, 10), new Rectangle(36, 30, 14, 12) })
                for (int y = square.Top; y < square.Bottom; y++)
                    for (int x = square.Left; x < square.Right; x++)
                        pixels[y * 64 + x] = 230;
            Assert.True(document.TryGetImageStack().DefaultScope.WriteChannelData(pixels, new Rectangle(0, 0, 64, 64), 0, 0, 0));
            var image = document.ImageContainer.DefaultImage;

            var errors = new NullErrorHandler();
            var pipeline = new Pipeline(errors) { Id = "dl-batch" };
            var input = Add(pipeline, "calnera.analysis.selection");
            var selection = (SelectionOperation)input.Operation;
            var settings = SelectionOperationSettings.CreateDefault();
            settings.FilePath = document.FilePath;
            settings.ImageSetId = image.Id;
            settings.Channels = new[] { 0 };
            settings.UpdateFromScope(image);
            selection.Settings = settings;
            input.Configure();
            var segmenter = (DLSegmentationOperation)Add(pipeline, DLSegmentationOperation.Id).Operation;
            segmenter.Channels = new[] { selection.OutputChannels[0] };
            segmenter.ModelFilePath = model;
            var store = (StoreObjectOperation)Add(pipeline, "calnera.analysis.store.StoreObjects").Operation;
            pipeline.ConfigureAll();
            store.Inputs = StorageFactory.FindObjectTags(store.GetPrimaryInputPort()).Select(t => new InputId(t.Id)).ToArray();
            var xml = new XmlDocument();
            new PipelineXml().Save(pipeline, xml, errors);
            string pipelineFile = Path.Combine(m_folder, "dl.pipeline.xml");
            xml.Save(pipelineFile);

            var job = new BatchAnalysisJob { Item = new BatchAnalysisItem(document.FilePath, image.Id, image.Name), ErrorHandler = errors };
            job.SetPipelineFile(pipelineFile);
            Assert.Equal(AnalysisJobResult.Successful, job.Run(new NullProgressMonitor()));

            using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
                Assert.Equal(2, commands.GetObjects().Count(o => o is calnera.objectstore.SegmentObject));
        }

        private static OperationAdapter Add(Pipeline pipeline, string operationId)
        {
            var adapter = new OperationAdapter(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor(operationId));
            pipeline.Add(adapter);
            return adapter;
        }
    }
}
