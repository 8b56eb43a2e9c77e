using System;

namespace calnera.objectstore;

/// <summary>
/// Stored as a byte; Undefined is zero so a default value means not set.
/// </summary>
public enum NodeType : Byte
{
    Undefined = 0x00,
    Root,
    Branch,
    Leaf,
    Support,
    // The names the trace colour selectors use for the values above.
    Start = Root,
    Branching = Branch,
    End = Leaf,
    Normal = Support,
    NORMAL = Support,
    Unknown = Undefined,
    Intermediate = Support, Path = Support, RootNodeWithConnectionToSomaObject = Root // the names the trace edit actions (023) give nodes made on an edge
}
