namespace calnera.objectstore.meshing.Service;

/// <summary>
/// Tuple containing the id of a segment requiring meshing, the associated quality and the meshing priority.
/// </summary>
public record MeshRequest(long SegmentId, SurfaceQuality Quality, MeshingPriority Priority);
