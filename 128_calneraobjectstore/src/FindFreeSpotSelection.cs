namespace calnera.objectstore;

/// <summary>
/// Filters for FindFreeSpots; null properties apply no filter.
/// </summary>
public record FindFreeSpotSelection
{
    /// <summary>
    /// Scope of the selected objects.
    /// </summary>
    public ScopeID? ScopeId { get; set; }
    
    /// <summary>
    /// ObjectType filter for selected objects.
    /// </summary>
    public int[]? ObjectTypes { get; set; }
    
    /// <summary>
    /// Tag match mode.
    /// </summary>
    public TagSelectionMode TagMode { get; set; }
    
    /// <summary>
    /// Tags filter for selected objects.
    /// </summary>
    public string[]? Tags { get; set; }
}
