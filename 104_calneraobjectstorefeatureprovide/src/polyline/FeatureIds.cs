namespace calnera.objectstore.featureprovider.polyline;

/// <summary>
/// A static class containing all feature ids used in the Polyline context.
/// </summary>
public class FeatureIds
{

    // Length
    /// <summary>
    /// The length of a Polyline feature.
    /// </summary>
    public const string PolylineLength = "calnera.analysis.features.polyline-length";

    // Point Count
    /// <summary>
    /// The number of linepoints in a Polyline feature.
    /// </summary>
    public const string PolylinePointCount = "calnera.analysis.features.polyline-point-count";

    // Displacement
    /// <summary>
    /// The displacement of start and end point of a Polyline feature.
    /// </summary>
    public const string PolylineDisplacement = "calnera.analysis.features.polyline-displacement";

    // Section Lengths
    /// <summary>
    /// The section lengths of a Polyline feature.
    /// </summary>
    public const string PolylineSectionLengths = "calnera.analysis.features.polyline-section-lengths";

    // Angles
    /// <summary>
    /// The angles of a Polyline feature.
    /// </summary>
    public const string PolylineAngles = "calnera.analysis.features.polyline-angles";
}
