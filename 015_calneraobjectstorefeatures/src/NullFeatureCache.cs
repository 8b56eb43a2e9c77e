namespace calnera.objectstore.features;

/// <summary>
/// A dummy implementation of <see cref="IFeatureCache"/>.
/// </summary>
/// <remarks>
/// Use when no cache is needed but the behaviour of a non existent cache has to be
/// mimicked.
/// </remarks>
internal class NullFeatureCache : IFeatureCache
{
    #region IFeatureCache implementation
    /// <summary>
    /// Reports that caching is off and always recalculates, so callers see the same results as when
    /// no cache exists.
    /// </summary>
    public bool Enabled => false;

    public void FeatureStoreClosing(IFeatureStore store)
    {
    }

    public T GetFeature<T>(ICachableFeatureDescriptor<T> descriptor, long objectId, IFeatureContext context, CancellationToken token) where T : class, IFeature
    {
        return  descriptor.CalculateFeature(context, objectId, token);
    }

    public void Stop()
    {
    }
    #endregion
}
