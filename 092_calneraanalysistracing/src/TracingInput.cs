/*
 * Segmentation input extended with an object storage and the tag names of the input objects.
 */
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.segmentation;

namespace calnera.analysis.tracing;

public class TracingInput : SegmentationInput
{
    public ObjectStorage InputObjectStorage;
    public string[] InputObjectTags;
}
