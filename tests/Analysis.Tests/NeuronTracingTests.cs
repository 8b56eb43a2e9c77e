using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using calnera;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysis.tracing.neuronTracer;
using calnera.analysis.tracing.spineTracer;
using calnera.analysis.tracing.traceToSegment;
using calnera.analysisoperations.import;
using calnera.browser;
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.edit;
using calnera.objectstore.edit.trace;
using System.Linq;
using calneraPro;
using Xunit;

namespace Analysis.Tests
{
    // The neuron tracing plug-in (092) in the started program: its operations in the analysis
    // registry, and its operations run on a small image through pipeline file jobs.
    [Collection("AnalysisCore")]
    public class NeuronTracingTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "anatrace-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "anatrace-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();
        private readonly List<string> m_errors = new List<string>();

        public NeuronTracingTests()
        {
            AnalysisCore.Reset();
            m_launcher.StartHost(new calnera.vision.launcher.StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.objectstore.integration", "calnera.analysis.integration", "calnera.analysis.tracing", "calnera.analysisoperations" } },
                AppDomain.CurrentDomain.BaseDirectory);
        }

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            m_launcher.Shutdown();
            AnalysisCore.Reset();
            File.Delete(m_preferencesFile);
            foreach (var part in new[] { m_file, Path.ChangeExtension(m_file, ".objects"), Path.ChangeExtension(m_file, ".cache") })
                File.Delete(part);
        }

        [Fact]
        public void StartedProgramRegistersTheTracingOperations()
        {
            var registry = AnalysisCore.AnalysisExtensionRegistry;
            Assert.Equal("Neurite Tracer", registry.GetOperationDescriptor("calnera.analysis.segmentation.NeuronTracer").Name);
            Assert.Equal("Neuron Tracer", registry.GetOperationDescriptor("calnera.analysis.volume.NeuronTracerFromCellBody").Name);
            Assert.Equal("Spine Tracer", registry.GetOperationDescriptor("calnera.analysis.volume.SpineTracer").Name);
            Assert.Equal("Convert Traces to Segments", registry.GetOperationDescriptor("calnera.analysis.volume.TraceToSegmentOperation").Name);
        }

        [Fact]
        public void TraceToSegmentConvertsAnImportedTraceIntoOneSegment()
        {
            var document = CreateDocumentWithTrace(out long traceId);
            var pipeline = new Pipeline(new ErrorHandler(m_errors));
            AddSelection(pipeline, document);
            var import = AddImport(pipeline);
            var convertAdapter = Add(pipeline, "calnera.analysis.volume.TraceToSegmentOperation");
            var convert = (TraceToSegmentOperation)convertAdapter.Operation;
            convert.InputPorts[0].SetConnection(import.OutputPorts[0].Extent.ObjectTags[0]);
            var configured = convertAdapter.Configure();
            Assert.False(configured.IsError, configured.Message);
            string segments = convert.OutputPorts[0].Extent.ObjectTags[0].Name;

            Assert.True(RunAsFile(pipeline, document) == AnalysisJobResult.Successful, string.Join("; ", m_errors));
            using (var commands = document.GetObjectStoreFactory(true).CreateCommands())
            {
                var ids = commands.GetTagsForName(segments).SelectMany(tag => commands.GetObjectIdsByTagId(tag.Id)).Distinct().ToList();
                var segment = commands.GetObjects().Single(o => o.Id == Assert.Single(ids));
                Assert.IsType<SegmentObject>(segment);
                Assert.InRange(segment.Bounds.X1, 3, 4);
                Assert.InRange(segment.Bounds.X2, 24, 25);
                // The segment records the trace it was made from in the "Original Trace" feature.
                var traceIdValue = Assert.Single(commands.GetStoredFeature(calnera.objectstore.featureprovider.OriginalTraceFeature.FeatureID).Values);
                Assert.Equal(traceId, commands.LoadFeatureInt64(segment.Id, traceIdValue.Id));
            }
        }

        [Fact]
        public void SpineTracerNeedsTheDeepD3ModelOrElseAComputeDevice()
        {
            // Spine segments made from the imported trace by the trace-to-segment conversion.
            var document = CreateDocumentWithTrace(out _);
            var pipeline = new Pipeline(new ErrorHandler(m_errors));
            var selection = AddSelection(pipeline, document);
            var import = AddImport(pipeline);
            var convertAdapter = Add(pipeline, "calnera.analysis.volume.TraceToSegmentOperation");
            convertAdapter.Operation.InputPorts[0].SetConnection(import.OutputPorts[0].Extent.ObjectTags[0]);
            Assert.False(convertAdapter.Configure().IsError);
            var tracerAdapter = Add(pipeline, SpineTracer.Id);
            var tracer = (SpineTracer)tracerAdapter.Operation;
            tracer.InputPorts[0].SetConnection(import.OutputPorts[0].Extent.ObjectTags[0]);
            tracer.InputPorts[1].SetConnection(selection.OutputChannels[0]);

            // The default, AI-assisted method needs the DeepD3 model, which is not shipped.
            Assert.Equal(SpineTracingMethods.AIAssisted, tracer.SpineTracingMethod);
            Assert.Equal("The deepD3 model used by AI-assisted method is missing.", tracerAdapter.Configure().Message);

            // With given spine segments the spine finder works on an IPL device, on which the
            // ipl-capi stand-in computes nothing: the run ends with the adapter's message.
            tracer.SpineTracingMethod = SpineTracingMethods.UseSpineSegments;
            tracer.InputPorts[2].SetConnection(convertAdapter.Operation.OutputPorts[0].Extent.ObjectTags[0]);
            var configured = tracerAdapter.Configure();
            Assert.False(configured.IsError, configured.Message);
            Assert.Equal(AnalysisJobResult.Failed, RunAsFile(pipeline, document));
            Assert.Equal("Internal Error occurred. See error.log", Assert.Single(m_errors));
        }

        private Document CreateDocument()
        {
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32));
            return Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
        }

        // One straight trace of radius 1 from (4, 16) to (24, 16) among the document's objects.
        private Document CreateDocumentWithTrace(out long traceId)
        {
            var document = CreateDocument();
            var session = new TraceEditSession("Edit Trace");
            session.Open(document, DocumentStorageType.Objects, document.ImageContainer.DefaultImage);
            var component = session.GetTraceEditSupport(0).AddComponent();
            TraceEditSupport.AddConnection(TraceEditSupport.AddNode(component, new TracePoint(4, 16, 0, 1)), TraceEditSupport.AddNode(component, new TracePoint(24, 16, 0, 1)));
            Assert.True(session.SaveChanges(out _, out _, out long[] created));
            traceId = Assert.Single(created);
            return document;
        }

        private static SelectionOperation AddSelection(Pipeline pipeline, Document document)
        {
            var input = Add(pipeline, "calnera.analysis.selection");
            var selection = (SelectionOperation)input.Operation;
            var image = document.ImageContainer.DefaultImage;
            var settings = SelectionOperationSettings.CreateDefault();
            settings.FilePath = document.FilePath;
            settings.ImageSetId = image.Id;
            settings.Channels = new[] { 0 };
            settings.UpdateFromScope(image);
            selection.Settings = settings;
            var configured = input.Configure();
            Assert.False(configured.IsError, configured.Message);
            return selection;
        }

        // "Import Document Objects" (072): all of the document's objects.
        private static Operation AddImport(Pipeline pipeline)
        {
            var import = Add(pipeline, ImportObjectOperation.Id);
            var configured = import.Configure();
            Assert.False(configured.IsError, configured.Message);
            return import.Operation;
        }

        private AnalysisJobResult RunAsFile(Pipeline pipeline, Document document)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pipeline.xml");
            var xml = new System.Xml.XmlDocument();
            new PipelineXml().Save(pipeline, xml, new ErrorHandler(m_errors));
            xml.Save(file);
            try
            {
                var job = new AnalysisPipelineFileJob { PipelineFile = file, DocumentFile = document.FilePath, ReconfigureSelection = true, ErrorHandler = new ErrorHandler(m_errors) };
                return job.Run(new NullProgressMonitor());
            }
            finally
            {
                File.Delete(file);
            }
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
