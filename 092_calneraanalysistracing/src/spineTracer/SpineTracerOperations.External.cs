using calnera.ImageAbstraction;
using System;
using System.Collections.Concurrent;

using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
// using calnera.analysis.imageProcessing.structuring; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.imageProcessing.strategies;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.operations.dl;
using calnera.analysis.preview;
using calnera.ipl;
using calnera.objectstore;
using calnera.objectstore.commands.trace;
using calnera.objectstore.edit;
using calnera.objectstore.edit.trace;
using calnera.objectstore.geometry;
// using calnera.objectstore.geometry.shapes; // a namespace this code base lacks; nothing of it is used
// using calnera.objectstore.operations; // a namespace this code base lacks; nothing of it is used
// using calnera.objectstore.properties; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.utils;

using static calnera.analysis.preview.PreviewLayerDescription;
using static calnera.objectstore.SemanticType;
// using static calnera.objectstore.operations.MemoryUtils; // a class this code base lacks; nothing of it is used
// using static calnera.analysis.imageProcessing.utils.BlockingUtils; // a class this code base lacks; nothing of it is used

namespace calnera.analysis.tracing.spineTracer {
    /// <summary>
    /// Extracts spines with the ONNX model and pushes them into the shared queue; attachment
    /// happens in the base class.
    /// </summary>
    internal class DLSpineExtractor : SpineExtractorBase {
        protected override OperationResult ExtractSpinesCore(TraceEditSession session, SpineTracerInput input, int t, BlockingCollection<ExtractedSpine> extractedSpines,
            PreviewLayerDescription[] previewLayers, IProgressMonitor monitor) {
            var processor = new DLSpineProcessor(session, input, extractedSpines, previewLayers, Settings);
            var strategy = new Strategy();
            var subset = RegionUtils.GetSubset(input.WorkingExtent, t);
            var result = OperationResult.Ok();

            result += processor.Init(subset, new SubProgressMonitor(monitor, 0));

            try {
                result += strategy.Run(processor, subset, 0, monitor);
            } catch (Exception e) {
                result = OperationResult.Error(e.Message);
                throw;
            } finally {
                processor.Release(subset, !result.IsOk, new SubProgressMonitor(monitor, 0));
            }

            return result;
        }
    }
}
