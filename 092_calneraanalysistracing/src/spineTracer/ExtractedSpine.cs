using calnera.analysis.core;
using calnera.objectstore;
using calnera.objectstore.edit.trace;

using TeltaTec.CS;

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
