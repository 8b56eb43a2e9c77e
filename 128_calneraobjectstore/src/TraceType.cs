namespace calnera.objectstore;

/// <summary>
/// Stored as a byte; Undefined is zero.
/// </summary>
public enum TraceType : byte
{
    Undefined = 0x00,
    Neuron,
    Skeleton,
    Vessels,
    Generic = Undefined, // the trace type of the plain trace edit support (023)
    Branch = Undefined // the spine tracer's (092) preview copy: loose spine branches, no neuron
}
