/*
 * Tracks memory-allocated image sub-blocks in a concurrent map whose value is the generation of
 * the latest Add that saw each one, and keeps a running byte total against a size limit. Add
 * stamps every allocated sub-block of an accessor with a new generation and counts the size of
 * newly seen ones. Setting the limit or adding then evicts entries with the oldest stamps first,
 * asking each to free its memory, until the total fits. Clear frees and uncounts every entry.
 */
using Zenlelio.Micro.Imaging;

namespace calnera.ImageAbstraction.Czi;

internal interface ISubBlockCache
{
    long MaxCacheSize { get; set; }

    void Add(ImageAccessor imageAccessor);
}

internal class SubBlockCache : ISubBlockCache
{
    private readonly System.Collections.Concurrent.ConcurrentDictionary<ImageSubBlock, long> m_cache;

    private readonly Func<ImageSubBlock, long> makeSpace;

    /// <summary>
    /// Rises once per Add, so a smaller stamp means a sub-block last added longer ago, and eviction
    /// order follows it.
    /// </summary>
    private long m_generation;

    private long m_cacheSize;

    private long m_maxCacheSize;

    public SubBlockCache(Func<ImageSubBlock, long> makeSpace = null)
    {
        m_cache = new System.Collections.Concurrent.ConcurrentDictionary<ImageSubBlock, long>();

        this.makeSpace = makeSpace ?? (static (b) => b.MakeSpace());
    }

    public long MaxCacheSize
    {
        get => m_maxCacheSize;
        set
        {
            m_maxCacheSize = value;
            EnsureMaxCacheSize();
        }
    }

    public void Add(ImageAccessor imageAccessor)
    {
        // A zero limit turns caching off, so nothing is stamped or counted.
        if (m_maxCacheSize == 0)
        {
            return;
        }

        // generation overflow
        long generation = Interlocked.Increment(ref m_generation);
        // The stamp is zero only after the counter has wrapped past the largest long; all entries
        // are freed then.
        if (generation == 0)
        {
            Clear();
        }

        foreach (ImageSubBlock imageSubBlock in imageAccessor.GetSubBlocks().Where(sb => sb != null && sb.IsMemoryAllocated))
        {
            var wasPresent = false;
            m_cache.AddOrUpdate(imageSubBlock, generation, (_, _) =>
            {
                wasPresent = true;
                return generation;
            });
            // Only a first insert adds to the total; adding again just refreshes the stamp, so
            // each sub-block is counted once.
            if (!wasPresent)
            {
                _ = Interlocked.Add(ref m_cacheSize, imageSubBlock.DataSize);
            }
        }

        EnsureMaxCacheSize();
    }

    public void Clear()
    {
        foreach (var kvp in m_cache.ToArray())
        {
            // Removing by key and value drops the entry only if its stamp is unchanged since the
            // snapshot, so an entry re-stamped by a concurrent Add stays.
            if (((ICollection<KeyValuePair<ImageSubBlock, long>>)m_cache).Remove(kvp))
            {
                kvp.Key.MakeSpace();
                _ = Interlocked.Add(ref m_cacheSize, -kvp.Key.DataSize);
            }
        }
    }

    private void EnsureMaxCacheSize()
    {
        if (m_cacheSize <= m_maxCacheSize)
        {
            return;
        }

        // evict subblocks from cache
        foreach (var imageSubBlock in m_cache.ToArray().OrderBy(kvp => kvp.Value).Select(kvp => kvp.Key))
        {
            if (m_cacheSize <= m_maxCacheSize)
            {
                return;
            }

            if (m_cache.TryRemove(imageSubBlock, out long dateLastAccess))
            {
                long dataSize = imageSubBlock.DataSize;
                // A disposed sub-block is dropped and uncounted without being asked to free
                // anything.
                if (imageSubBlock.IsDisposed)
                {
                    _ = Interlocked.Add(ref m_cacheSize, -dataSize);
                }
                else
                {
                    // If freeing reports zero bytes, the entry goes back with its old stamp and
                    // the total is left unchanged.
                    if (makeSpace(imageSubBlock) == 0)
                    {
                        _ = m_cache.TryAdd(imageSubBlock, dateLastAccess);
                    }
                    else
                    {
                        _ = Interlocked.Add(ref m_cacheSize, -dataSize);
                    }
                }
            }
        }
    }
}
