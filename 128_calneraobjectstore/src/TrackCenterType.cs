namespace calnera.objectstore;

/// <summary>
/// Chooses which point stands for an object at each time step of a track.
/// </summary>
public enum TrackCenterType
{
    /// <summary>Use the 'center of bounding box' for the track slice coordinates.</summary>
    CenterOfBoundingBox,
    /// <summary>Use the 'center of geometry' for the track slice coordinates.</summary>
    CenterOfGeometry,
    /// <summary>Use the 'intensity center' as coordinate for the track slice.</summary>
    CenterOfIntensity
}
