namespace calnera.ipl;

/// <summary>Represents the type of a node attached to a trace.</summary>
/// <remarks>Numerical values are guaranteed to be stable and may be exported as is to an external file.</remarks>
public enum NodeType
{
    /// <summary>WOP-provided label missing.</summary>
    Undefined = 0,

    /// <summary>Cell bodies (from silver images: only if not organelle detection enabled)</summary>
    Soma = 1,

    /// <summary>Axon</summary>
    Axon = 2,

    /// <summary>Basal dendrites</summary>
    BasalDendrite = 3,

    /// <summary>Apical dendrites</summary>
    ApicalDendrite = 4,

    /// <summary>Intersection</summary>
    Fork = 5,

    /// <summary>Terminals</summary>
    End = 6,

    // The names the tracing operations (092) give node types: the soma terminal and dendrites are
    // the types above; spine, root and continuation nodes are types of their own that this
    // library's tracers do not assign.
    Terminal = Soma,

    Dendrite = BasalDendrite,

    Spine = 7,

    Root = 8,

    Continuation = 9,
}
