namespace calnera.objectstore.features;

/// <summary>
/// This class provides access to the standard feature cache.
/// </summary>
public class FeatureCache
{
    /// <summary>
    /// The current cache.
    /// </summary>
    public static IFeatureCache Instance => FeatureRegistry.Instance.FeatureCache;
}
