namespace calnera.objectstore.regionmask;

/// <summary>
/// Chooses the lookup table used for skeletonization.
/// </summary>
public enum SkeletonLUT
{
    Simple,
    MedialAxis,
    MedialSurface
}
