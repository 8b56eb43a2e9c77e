namespace calnera.objectstore;

/// <summary>
/// Values from Soma on continue counting from 0x0a, so Axon is 0x0b; inserting a member shifts all
/// later stored values.
/// </summary>
public enum SemanticType : byte
{
    None = 0x00,
    Undefined = 0x01,

    Soma = 0x0a,
    Axon,
    Dendrite,
    ApicalDendrite,
    Spine,
    ApicalTuft,
    // The names the trace colour selectors use for the values above.
    ApicalDendriticTrunk = ApicalDendrite,
    BasalDendrite = Dendrite,
    // The name a new trace component gets its type by.
    DEFAULT = Undefined,
    Default = Undefined,
    Neurite = Undefined, NeuriteExtension = Spine, // the names the neuron editing (023) uses; Neurite is the plain type 1
    CellBody = Soma, // the name of the 4D viewer's trace drawing (144)
    Body = Soma, Unknown = None, // the trace tool (086): the cell body component; no common type of several points
    TracingComponent = Spine, // the spine tracer (092): the type of the spine components it adds
    Segment = Undefined, // the trace tool (086): the plain type a point gets back when it stops being a cell body
    NEURITE = Undefined, MAIN_NEURITE = Soma, APICAL_DENDRITE = ApicalDendrite, // split traces (023) names the plain neurite, the cell body (shown as "Cell Body") and the apical dendrite so
    GROUP = 0x20, // split traces (023): components that travel with the component they connect to; this store version writes none
}
