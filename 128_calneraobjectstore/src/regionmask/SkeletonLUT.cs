namespace calnera.objectstore.regionmask;

/// <summary>
/// Chooses the lookup table used for skeletonization.
/// </summary>
public enum SkeletonLUT
{
    Simple,
    MedialAxis,
    MedialSurface,
    ThinningK3M = 3 // the default of 109's advanced modification dialog: a K3M thinning table (no Thinning_K3M resource in this tree, not one of the three above); the skeletonizer refuses it
}
