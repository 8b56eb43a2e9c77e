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
        OutOfMemory
    }

    /// <summary>
    /// What to delete after removal leaves parts unconnected.
    /// </summary>
    public enum RemovalCleanupMode
    {
        None,
        DanglingNodes,
        DanglingComponents
    }

    public enum ExtractionConnectionType
    {
        All,

        Edges,

        Outgoing,

        None
    }
}
