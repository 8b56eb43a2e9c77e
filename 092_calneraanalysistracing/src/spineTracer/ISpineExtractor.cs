/*
 * Internal contract for spine extraction: replaceable SpineExtractionSettings plus one call that
 * works on a TraceEditSession at timepoint t and returns an OperationResult.
 */
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.ImageAbstraction;
using calnera.objectstore.edit;

namespace calnera.analysis.tracing.spineTracer
{
    internal interface ISpineExtractor
    {
        public SpineExtractionSettings Settings { get; set; }

        public OperationResult ExtractSpines(TraceEditSession session, SpineTracerInput input, int t, PreviewLayerDescription[] previewLayers, IProgressMonitor monitor);
    }
}
