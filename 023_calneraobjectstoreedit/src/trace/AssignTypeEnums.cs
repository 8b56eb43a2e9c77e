using calnera.ImageAbstraction;
using calnera.objectstore.collections;

namespace calnera.objectstore.edit.trace
{
    /// <summary>
    /// Result of checking whether a type can be assigned; only Possible allows it.
    /// </summary>
    public enum AssignPossibility
    {
        Possible,
        Circle,
        IncompatibleType,
        AlreadyHaveType,
        MissingInput,
        EdgeUnsupported,
        ConnectionUnsupported,
        UnsupportedTraceType,
        IncompatibleGeometry,
        // The names the trace tool (086) reports the reasons by.
        Can = Possible, NoCir = Circle, NoSpe = IncompatibleType, NoOth = AlreadyHaveType, Seg = MissingInput, Left = EdgeUnsupported,
        Sup = ConnectionUnsupported, Neu = UnsupportedTraceType, Ske = IncompatibleGeometry
    }

    /// <summary>
    /// Result of checking whether two trace parts may be connected.
    /// </summary>
    public enum ConnectionPossibility
    {
        Possible,
        Circle,
        DoubleChilds,
        IncompatibleType,
        DoubleParents,
        OutOfMemory,
        Can = Possible, NoCir = Circle, Two = DoubleParents, Type = IncompatibleType // the names the trace tool (086) reports the reasons by
    }

    /// <summary>
    /// What to delete after removal leaves parts unconnected.
    /// </summary>
    public enum RemovalCleanupMode
    {
        None,
        DanglingNodes,
        DanglingComponents,
        // As DanglingNodes, and a node left with just one incoming and one outgoing edge (a former
        // branch point) is joined into a single edge; the trace tool (086) removes with it.
        CollapseBranch
    }

    public enum ExtractionConnectionType
    {
        All,

        Edges,

        Outgoing,

        None
    }
}
