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
    TraceStrucutre,
    TrackStartNodeColored,
    TrackEndNodeColored,
    // The names the style rules and trace colour selectors use for the values above.
    Fixed = Random,
    TraceLevelBased = TraceLevel,
    TraceDepthBased = TraceDepth,
    TraceComponentBased = TraceComponent,
    TraceStructureBased = TraceStrucutre,
    SegmentBased = Child, TimeBased = TrackTime, FromSegmentationTimeTrack = TrackTime, RandomEachObject = Random, Distributed = Random, // the names of the object table and its plots (109)
    Absolute = Simple, Static = Simple, // the draw tool: a class style with one set ARGB colour
    ConditionOnSelection = 11, ConditionOnSelectionAndPrimaryIntensity, ConditionSurface, ConditionSurfaceAndPrimaryIntensity // the conditional kinds the 4D viewer (144) draws with a bright box
}
