using System;

namespace calnera.objectstore.styles;

/// <summary>
/// How object colors are chosen.
/// </summary>
public enum ObjectColoringMode
{
    None,
    Fixed,
    Random,
    Parent,
    Child,
    Time,
    Feature,
    TraceLevel,
    TraceDepth,
    TraceComponent,
    TraceStructure,
    TrackDivisionLevel,
    TrackLength,
    TraceLength,
    TraceType
}
