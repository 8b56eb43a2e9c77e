/*
 * Extends the segmentation input with what spine tracing reads: spine and trace storages with
 * their tags, a probability map, and a preview box; in 3D preview, spines whose head lies outside
 * that box are dropped.
 */
using calnera.analysis.core;
using calnera.analysis.segmentation;

namespace calnera.analysis.tracing.spineTracer {
    public class SpineTracerInput : SegmentationInput {
        public Extent WorkingObjectExtent;
        public ObjectStorage InputSpinesObjectStorage;
        public string [] InputSpinesObjectTags;

        public calnera.analysis.core.ObjectStorage InputTracesObjectStorage;
        public string [] InputTracesObjectTags;

        public ChannelIdentifierWithComponent ProbabilityMapChannel;
        public VoxelStorage ProbabilityMapVoxelStorage;

        public Bounds4D PreviewObjectROI;
        public bool Is3DPreview;
    }
}
