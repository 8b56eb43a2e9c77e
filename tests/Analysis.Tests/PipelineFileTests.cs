using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.integration.operations.segmentation;
using calnera.analysis.segmentation.operations;
using calnera.ImageAbstraction;
using Xunit;

namespace Analysis.Tests
{
    // The operations come from the providers the program registers: the core plug-in of the
    // analysis and the segmentation plug-in of the integration.
    [Collection("AnalysisCore")]
    public class PipelineFileTests : IDisposable
    {
        private const string InputId = "calnera.analysis.selection";
        private const string SegmenterId = "calnera.analysis.segmentation.IntensityThreshold";

        private readonly RecordingErrorHandler m_errors = new RecordingErrorHandler();

        public PipelineFileTests()
        {
            AnalysisCore.Reset();
            AnalysisCore.UseConfiguration(builder => builder.UseOperationProviders(new AnalysisExtensionProvider[]
            {
                new AnalysisCorePlugin(), new AnalysisSegmentationOperationsPlugin()
            }));
        }

        public void Dispose() => AnalysisCore.Reset();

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
