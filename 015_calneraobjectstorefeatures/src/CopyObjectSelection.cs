namespace calnera.objectstore.features;

/// <summary>
/// Describes a selection of objects filtering tags and selection bounds.
/// </summary>
public class CopyObjectSelection
{
    /// <summary>
    /// The ids of the objects to retrieve.
    /// </summary>
    public long[] Ids;

    /// <summary>
    /// The scopeid of the objects to retrieve.
    /// </summary>
    public ScopeID? ScopeId;

    /// <summary>
    /// Tags the objects must have to be included in the result.
    /// </summary>
    public string[] Tags;

    /// <summary>
    /// Boundary in which the object must be contained to be included in the result.
    /// </summary>
    public SelectionBounds Bounds;
}
