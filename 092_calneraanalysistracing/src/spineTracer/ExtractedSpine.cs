using calnera.analysis.core;
using calnera.objectstore;
using calnera.objectstore.edit.trace;

// using TeltaTec.CS; // a namespace this code base lacks; nothing of it is used

namespace calnera.analysis.tracing.spineTracer;

/// <summary>
/// Holds one extracted spine: the spine object, the edit support, and the path of trace points.
/// </summary>
internal class ExtractedSpine
{
    public StorageObject SpineObject;
    public NeuronEditSupport NeuronEditSupport;
    public TracePoint[] Path;
}
