namespace calnera.objectstore.styles;

/// <summary>
/// How an object is drawn.
/// </summary>
public enum ObjectVisualization
{
    Undefined,
    CentroidFixed,
    CentroidApproximated,
    Surface,
    // The name the surface preview rule uses.
    Volume = Surface
}
