/*
 * Collects feature registry settings through chained calls that each return the builder, then
 * supplies them through internal getters. A later Use call replaces an earlier one, while
 * providers accumulate. Unset or null settings resolve to default implementations, except the
 * storage provider, which stays null.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace calnera.objectstore.features;

/// <summary>
/// Implementation of IFeatureRegistry interface
/// </summary>
internal class FeatureRegistryBuilder : IFeatureRegistryBuilder
{
    #region data members

    private readonly List<IFeatureProvider> m_providers = new();
    /// <summary>
    /// These functions run only when GetFeatureProviders is enumerated, and they run again on each
    /// enumeration.
    /// </summary>
    private readonly List<Func<IEnumerable<IFeatureProvider>>> m_providerFunctions = new();
    private Func<ICustomFeatureStorage> m_getCustomStorage;
    private Func<IFeatureCache> m_getFeatureCache;
    private IStoreFactoryProvider m_storageProvider;
    private IFeaturGradientProvider m_gradientProvider;
    private ILoggerFactory m_loggerFactory;

    #endregion

    #region IFeatureRegistryBuilder functions

    public IFeatureRegistryBuilder AddFeatureProvider(IFeatureProvider provider)
    {
        m_providers.Add(provider);
        return this;
    }

    public IFeatureRegistryBuilder AddFeatureProviders(IEnumerable<IFeatureProvider> providers)
    {
        m_providers.AddRange(providers);
        return this;
    }

    public IFeatureRegistryBuilder AddFeatureProviders(Func<IEnumerable<IFeatureProvider>> getProviders)
    {
        m_providerFunctions.Add(getProviders);
        return this;
    }

    public IFeatureRegistryBuilder UseLoggerFactory(ILoggerFactory loggerFactory)
    {
        m_loggerFactory = loggerFactory;
        return this;
    }

    public IFeatureRegistryBuilder UseStorageProvider(IStoreFactoryProvider provider)
    {
        m_storageProvider = provider;
        return this;
    }

    public IFeatureRegistryBuilder UseCustomFeatureStorage(ICustomFeatureStorage customStorage)
    {
        m_getCustomStorage = () => customStorage;

        return this;
    }

    public IFeatureRegistryBuilder UseCustomFeatureStorage(Func<ICustomFeatureStorage> customStorageFunc)
    {
        m_getCustomStorage = customStorageFunc;

        return this;
    }

    public IFeatureRegistryBuilder UseFeatureCache(IFeatureCache featureCache)
    {
        m_getFeatureCache = () => featureCache;
        return this;
    }

    public IFeatureRegistryBuilder UseGradientProvider(IFeaturGradientProvider provider)
    {
        m_gradientProvider = provider;
        return this;
    }

    #endregion

    #region getters
    internal ICustomFeatureStorage GetCustomFeatureStorageOrDefault()
    {
        // The function runs on every call, and a null result also falls back, so each fallback is
        // a new empty storage.
        return m_getCustomStorage?.Invoke() ?? new NullFeatureStorage();
    }

    /// <summary>
    /// Gets the registered feature providers
    /// </summary>
    internal IEnumerable<IFeatureProvider> GetFeatureProviders()
    {
        // Concat is lazy, so providers added after this call still appear in the sequence when it
        // is enumerated later.
        return m_providers.Concat(m_providerFunctions.SelectMany(func => func.Invoke()));
    }

    internal IFeatureCache GetFeatureCacheOrDefault()
    {
        return m_getFeatureCache?.Invoke() ?? new NullFeatureCache();
    }

    internal ILoggerFactory GetLoggerFactoryOrDefault()
    {
        return m_loggerFactory ?? NullLoggerFactory.Instance;
    }

    /// <summary>
    /// Has no default, so callers get null when UseStorageProvider was never called.
    /// </summary>
    internal IStoreFactoryProvider GetStorageProvider()
    {
        return m_storageProvider;
    }

    internal IFeaturGradientProvider GetGradientProviderOrDefault()
    {
        return m_gradientProvider ?? new SimpleFeatureGradientProvider();
    }
    #endregion
}
