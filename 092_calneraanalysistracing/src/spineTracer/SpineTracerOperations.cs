using System;
using System.Collections.Concurrent;

using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
// using calnera.analysis.imageProcessing.structuring; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.imageProcessing.strategies;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.operations.dl;
using calnera.analysis.preview;
// using calnera.analysis.settings; // a namespace this code base lacks; nothing of it is used
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands.trace;
using calnera.objectstore.edit;
using calnera.objectstore.edit.trace;
// using calnera.objectstore.geometry.shapes; // a namespace this code base lacks; nothing of it is used
// using calnera.objectstore.operations; // a namespace this code base lacks; nothing of it is used

using static calnera.analysis.preview.PreviewLayerDescription;
using static calnera.objectstore.SemanticType;
// using static calnera.objectstore.operations.MemoryUtils; // a class this code base lacks; nothing of it is used
// using static calnera.analysis.imageProcessing.utils.BlockingUtils; // a class this code base lacks; nothing of it is used
// using calnera.analysis.operations.classifierCS.gpu; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.utils;

namespace calnera.analysis.tracing.spineTracer {
    internal class ExternalSpineExtractor : SpineExtractorBase {
        /// <summary>
        /// Feeds spines from existing spine objects into the shared queue; the base class assigns
        /// them to traces.
        /// </summary>
        protected override OperationResult ExtractSpinesCore(TraceEditSession session, SpineTracerInput input, int t, BlockingCollection<ExtractedSpine> extractedSpines,
            PreviewLayerDescription[] previewLayers, IProgressMonitor monitor) {
            var processor = new ExternalSpineProcessor(session, input, extractedSpines, Settings);
            var strategy = new Strategy();
            var subset = RegionUtils.GetSubset(input.WorkingExtent, t);
            var result = OperationResult.Ok();

            result += processor.Init(subset, new SubProgressMonitor(monitor, 0));

            try {
                result += strategy.Run(processor, subset, 0, monitor);
            } catch (Exception e) {
                result = OperationResult.Error(e.Message);
                // Rethrown so the caller sees the failure; the error result set above is still
                // what Release receives.
                throw;
            } finally {
                // Release runs even on exceptions, and its second argument tells it whether the
                // run failed.
                processor.Release(subset, !result.IsOk, new SubProgressMonitor(monitor, 0));
            }

            return result;
        }
    }

    internal class ProbabilityMapSpineExtractor : SpineExtractorBase {
        protected override OperationResult ExtractSpinesCore(TraceEditSession session, SpineTracerInput input, int t, BlockingCollection<ExtractedSpine> extractedSpines,
            PreviewLayerDescription[] previewLayers, IProgressMonitor monitor) {
            
            var processor = new ProbabilityMapSpineProcessor(session, input, extractedSpines, previewLayers, Settings);
            var strategy = new Strategy();
            var subset = RegionUtils.GetSubset(input.WorkingExtent, t);
            var result = OperationResult.Ok();

            result += processor.Init(subset, new SubProgressMonitor(monitor, 0));

            try {
                result += strategy.Run(processor, subset, ProcessingFlags.None, monitor);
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
