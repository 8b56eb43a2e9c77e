/*
 * Returns features for objects, serving them from a per-store cache when enabled and calculating
 * them directly when not. On a miss, the first caller registers a pending item, calculates outside
 * the lock, writes the result to the feature store and wakes the other callers. Callers asking for
 * the same document, feature and object meanwhile wait on that item and reuse its result. The
 * pending list is also the lock object that guards the per-store feature id map.
 */
using calnera.ImageAbstraction;

namespace calnera.objectstore.features;

/// <summary>
/// A light weight feature cache that calculates the feature and stores the results in the object store.
/// </summary>
public class DefaultFeatureCache : IFeatureCache
{
    #region class CalculationItem
    private class CalculationItem
    {
        #region public members
        public IDocument Document;
        public long FeatureId;
        public long ObjectId;
        public byte[] Result;
        /// <summary>
        /// Set while the owning caller computes; waiters loop on it, and it is cleared only after
        /// the item leaves the list.
        /// </summary>
        public bool IsCalculating;
        #endregion
    }
    #endregion

    #region members
    /// <summary>
    /// Per store, maps a descriptor id to the id from GetOrCreateFeatureId, so the store is asked
    /// once per descriptor until FeatureStoreClosing drops that store.
    /// </summary>
    private readonly Dictionary<IFeatureStore, Dictionary<string, long>> m_featureIds = new Dictionary<IFeatureStore, Dictionary<string, long>>();
    private readonly LinkedList<CalculationItem> m_calculationList = new LinkedList<CalculationItem>();
    #endregion

    #region construction
    public DefaultFeatureCache(bool cacheValues = true)
    {
        Enabled = cacheValues;
    }
    #endregion

    #region IFeatureCache implementation
    public bool Enabled { get; protected set; }

    public virtual T GetFeature<T>(ICachableFeatureDescriptor<T> descriptor, long objectId, IFeatureContext featureContext, CancellationToken token) where T : class, IFeature
    {
        // A disabled cache neither reads nor writes the store, so every call recalculates.
        if (!Enabled)
        {
            return descriptor.CalculateFeature(featureContext, objectId, token);
        }

        byte[] cachedValue;
        StorageObject storageObject = null;

        lock (m_calculationList)
        {
            long featureId = GetDbFeatureId(descriptor, featureContext.FeatureStore);
            cachedValue = featureContext.FeatureStore.GetCachedValue(objectId, featureId);
            if (cachedValue == null)
            {
                // Check if cached value is currently calculating
                bool created = false;
                // An item matches only when document, feature id and object id all agree, so the
                // same object in another document gets its own calculation.
                var entry = m_calculationList.FirstOrDefault(entry => entry.Document == featureContext.Document && entry.FeatureId == featureId && entry.ObjectId == objectId);
                if (entry == null)
                {
                    entry = new CalculationItem
                            {
                                Document = featureContext.Document,
                                FeatureId = featureId,
                                ObjectId = objectId,
                                Result = null,
                                IsCalculating = true,
                            };
                    m_calculationList.AddLast(entry);
                    created = true;
                }
                // Monitor.Wait releases the lock while blocked, which lets the owner finish; the
                // loop re-checks because PulseAll also wakes waiters of other items.
                while (!created && entry.IsCalculating)
                {
                    Monitor.Wait(m_calculationList);
                }

                if (created)
                {
                    // We are responsible for calculation
                    bool locked = true;
                    try
                    {
                        storageObject = featureContext.GetObject(objectId);
                        if (storageObject != null)
                        {
                            // calculate feature outside cache lock
                            Monitor.Exit(m_calculationList);
                            locked = false;

                            entry.Result = descriptor.CalculateCacheValue(featureContext, storageObject, token);

                            Monitor.Enter(m_calculationList);
                            locked = true;
                        }

                        // write result to db
                        featureContext.FeatureStore.AddCacheEntry(objectId, featureId, entry.Result);
                    }
                    finally
                    {
                        if (!locked)
                        {
                            Monitor.Enter(m_calculationList);
                        }

                        // Removing the item before PulseAll lets a later miss start a fresh
                        // calculation; if calculation threw, waiters wake, read a null Result and
                        // return default.
                        m_calculationList.Remove(entry);
                        entry.IsCalculating = false;
                        Monitor.PulseAll(m_calculationList);
                    }
                }

                cachedValue = entry.Result;
            }
        }

        if (cachedValue == null)
        {
            return default(T);
        }

        return descriptor.CreateFeatureFromCacheValue(featureContext, objectId, cachedValue);
    }

    /// <summary>
    /// This takes the same lock as the other accesses to m_featureIds.
    /// </summary>
    public virtual void FeatureStoreClosing(IFeatureStore featureStore)
    {
        lock (m_calculationList)
        {
            m_featureIds.Remove(featureStore);
        }
    }

    public virtual void Stop()
    {
    }
    #endregion

    #region private helper
    /// <summary>
    /// Callers must hold the lock on m_calculationList, because that lock also protects
    /// m_featureIds.
    /// </summary>
    private long GetDbFeatureId(ICachableFeatureDescriptor<IFeature> featureDescriptor, IFeatureStore featureStore)
    {
        Dictionary<string, long> ids;
        if (!m_featureIds.TryGetValue(featureStore, out ids))
        {
            ids = new Dictionary<string, long>();
            m_featureIds[featureStore] = ids;
        }

        string id = featureDescriptor.Id;
        long dbId;
        if (!ids.TryGetValue(id, out dbId))
        {
            dbId = featureStore.GetOrCreateFeatureId(featureDescriptor);
            ids[id] = dbId;
        }

        return dbId;
    }
    #endregion
}
