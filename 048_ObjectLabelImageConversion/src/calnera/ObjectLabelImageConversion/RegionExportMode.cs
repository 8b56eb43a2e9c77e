/*
 * Three modes as plain enum values, numbered zero to two in declaration order.
 */
namespace calnera.ObjectLabelImageConversion;

/// <summary>
/// Modes to export objects and fill regions in object store,
/// determine actual planes per region
/// </summary>
public enum RegionExportMode
{
    Everything,

    Contiguous,

    SkipEmptyPlanes,
}
