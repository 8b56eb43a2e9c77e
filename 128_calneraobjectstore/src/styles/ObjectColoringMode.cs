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
    TraceType,
    TrackStartNodeColored,
    TrackEndNodeColored,
    Channel, OperationChannelOnly, Soma, // the analysis preview colours objects by their channel, the operation channel only, or soma (nuclei) colour
    Original, Tracking, // the analysis UI (088) shows swatches for objects in their own colours and coloured by track
    // The names the style rules use for the values above.
    FixedColor = Fixed,
    ObjectId = Random,
    ParentValue = Parent,
    InterObjects = Parent,
    ParentLabels = Parent,
    ByComponent = TraceComponent,
    ConnectedComponentIndex = TraceComponent, // the spine tracer's settings (100): its preview coloured by trace component
    FeatureValue = Feature,
    Gradient = Feature,
    TraceLevelBased = TraceLevel,
    TraceDepthBased = TraceDepth,
    TraceComponentBased = TraceComponent,
    TraceStructureBased = TraceStructure,
    // The names the object style dialog (082) uses: no colour of its own, one uniform colour, colour by feature range.
    Default = None, Uniform = Fixed, DynamicColor = Feature
}
