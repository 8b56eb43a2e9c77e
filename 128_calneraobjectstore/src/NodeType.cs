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
    Intermediate = Support, Path = Support, RootNodeWithConnectionToSomaObject = Root, // the names the trace edit actions (023) give nodes made on an edge
    SpineHolder = 5, StartPoint = Root, BranchPoint = Branch, EndPoint = Leaf, eNodeUnknown = Undefined // the names of the 4D viewer's trace drawing (144); a spine holder is the node a spine starts from
}
