using System;

namespace calnera.objectstore.styles;

/// <summary>
/// Kind of color a style holds.
/// </summary>
public enum StyleColorKind
{
    Simple,
    Invalid,
    Random,
    Child,
    TrackTime,
    TraceLevel,
    TraceDepth,
    TraceComponent,
    TraceStrucutre
}
