/*
 * Resolves and caches per-object styles for one document and image. The rules used are the preview
 * rule, then the document's stored rules by descending Order, then SingleObjectRule.Instance.
 * Cache misses seen by TryGetStyles are queued for a background task, which drains the queue in
 * sorted batches of up to 1000 IDs and stores the results in the cache; the cache's StylesStored
 * is re-raised as StylesCached. Every change of source, preview rule or properties to resolve goes
 * through Restart, which cancels the task, swaps in an empty cache and starts a new task.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.styles.intern;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace calnera.objectstore.styles
{
    public class ObjectStyleEngine : IObjectStyleEngine
    {
        public event EventHandler<ObjectStyleEventArgs> StylesChanged;
        public event EventHandler PreviewChanged;
        public event EventHandler<ObjectStyleEventArgs> StylesCached;

        /// <summary>
        /// Rules are reloaded and processing restarts only when the document, the image ID or
        /// useAnalysis differ from the current ones. Passing the same source does nothing.
        /// </summary>
        public void SetSource(IDocument document, IImage5D image, bool useAnalysis)
        {
            InternalSetSource(document, image, useAnalysis, true);
        }

        /// <summary>
        /// The context receives a freshly built rules array and the cache map current at this
        /// moment, so later rule changes don't alter a context already handed out.
        /// </summary>
        public RuleContext CreateContext()
        {
            return new RuleContext(m_document, m_useAnalysis, GetCurrentRules(), m_stylePropertiesToResolve, m_styleCache);
        }

        /// <summary>
        /// Every requested ID gets a style. Cached IDs take the cached one; the others are resolved
        /// at once with SingleObjectRule alone, not stored, and queued for the background task to
        /// resolve fully. Returns true only if all were cached; a null or empty collection returns
        /// true with an empty map. Example: for IDs 5 and 7 with only 5 cached, both get styles, 7
        /// is queued, and the result is false.
        /// </summary>
        public bool TryGetStyles(IEnumerable<long> collection, out IObjectStyleMap styles)
        {
            styles = new ObjectStyleMap();
            if (collection is null || !collection.Any())
                return true;

            var openIds = new List<long>();
            // A local reference is taken because ClearCache can swap m_styleCache on another
            // thread. Locking and reading must then use the same map.
            var cache = m_styleCache;
            lock (cache.SyncRoot)
            {
                foreach (var id in collection)
                {
                    if (cache.TryGetValue(id, out ObjectStyle style))
                        styles[id] = style;
                    else
                        openIds.Add(id);
                }
            }

            // Queued IDs are only processed once Restart has started a background task.
            foreach (var id in openIds)
                m_loadingQueue.Add(id);

            using (RuleContext context = new RuleContext(m_document, m_useAnalysis, m_backupRules, m_stylePropertiesToResolve))
            {
                var styleLookup = ObjectStyleRuleResolver.ResolveStyles(context, openIds, CancellationToken.None);
                foreach (var style in styleLookup)
                    styles[style.Key] = style.Value;
            }
            return !openIds.Any();
        }

        /// <summary>
        /// Returns the cached style, or resolves one with the full current rules and stores it. On
        /// cancellation it returns a new default style, which is not stored.
        /// </summary>
        public ObjectStyle GetStyle(long objId, CancellationToken token)
        {
            var cache = m_styleCache;
            lock (cache.SyncRoot)
            {
                if (cache.TryGetValue(objId, out ObjectStyle style))
                    return style;
            }

            try
            {
                ObjectStyle result;
                using (RuleContext context = CreateContext())
                {
                    result = ObjectStyleRuleResolver.ResolveStyle(context, objId, token);
                }

                cache.StoreObjectStyle(objId, result);
                return result;
            }
            catch (OperationCanceledException)
            {
                return new ObjectStyle();
            }
        }

        /// <summary>
        /// The source is cleared without reloading rules. Then, under the scheduling lock, the
        /// engine is marked disposed and the running task is cancelled, so a later Restart starts
        /// no new task. A second call returns early.
        /// </summary>
        public void Dispose()
        {
            if (m_disposed)
                return;

            InternalSetSource(null, null, false, false);
            lock (m_shedulingLock)
            {
                m_disposed = true;
                if (m_cancellationSource is not null)
                {
                    m_cancellationSource.Cancel();
                    m_cancellationSource.Dispose();
                    m_cancellationSource = null;
                }
            }
        }

        protected string ImageId => m_imageId;

        public IDocument Document => m_document;

        /// <summary>
        /// The image is looked up by the stored ID on every read, and this needs a document to be
        /// set.
        /// </summary>
        public IImage5D ImageSet => m_document.ImageContainer.GetImage(m_imageId);

        public bool UseAnalysis => m_useAnalysis;

        /// <summary>
        /// The new map is subscribed before it is swapped in, and the old one is unsubscribed. Late
        /// stores into the old map, such as those from a cancelled task still finishing a batch,
        /// then no longer raise StylesCached.
        /// </summary>
        protected void ClearCache()
        {
            var map = new ObjectStyleMap();
            map.StylesStored += OnObjectStyleCacheChanged;
            Interlocked.Exchange(ref m_styleCache, map).StylesStored -= OnObjectStyleCacheChanged;
        }

        /// <summary>
        /// Removed IDs are resolved again on their next lookup.
        /// </summary>
        protected void RemoveCache(long[] ids)
        {
            var cache = m_styleCache;
            lock (cache.SyncRoot)
            {
                foreach (var id in ids)
                    cache.Remove(id);
            }
        }

        /// <summary>
        /// Called when the document reference changes, before the style rules are reloaded.
        /// </summary>
        protected virtual void SetDocumentOverride(IDocument document)
        {
            // nothing to do here
        }

        public string[] StylePropertiesToResolve
        {
            get => m_stylePropertiesToResolve;
            set
            {
                // This compares array references, so assigning a new array with the same contents
                // still restarts processing.
                if (m_stylePropertiesToResolve == value)
                    return;

                m_stylePropertiesToResolve = value;
                Restart();
            }
        }

        /// <summary>
        /// Rules are ordered by descending Order, so Orders 3, 1, 2 are tried as 3, 2, 1. Any
        /// failure while loading leaves an empty list, so only the preview rule and the fallback
        /// apply. The engine then restarts and raises a Reset StylesChanged.
        /// </summary>
        protected void ReloadStyleRules()
        {
            try
            {
                IDocument document = m_document;
                // With no document, reading ImageSet throws and the catch below falls back to an
                // empty rule list.
                IImage5D image = this.ImageSet;
                if (document is not null && image is not null)
                {
                    // ToList forces the lazy sequence here, so the store commands are opened and
                    // disposed inside this try.
                    m_documentRules = document.LoadStyleRules(image, m_useAnalysis)
                        .OrderByDescending(x => x.Order)
                        .Select(styleRule => new BasicEngineRule(styleRule))
                        .ToList<IEngineRule>();
                }
                else
                {
                    m_documentRules = new List<IEngineRule>();
                }
            }
            catch
            {
                m_documentRules = new List<IEngineRule>();
            }

            Restart();
            OnStylesChanged(ObjectStyleEventArgs.Reset);
        }

        protected void OnStylesChanged(ObjectStyleEventArgs e)
        {
            StylesChanged?.Invoke(this, e);
        }

        /// <summary>
        /// The order is the preview rule if one is set, then the document rules, then
        /// SingleObjectRule.Instance last. A new array is built on each call.
        /// </summary>
        protected IEngineRule[] GetCurrentRules()
        {
            var rules = new List<IEngineRule>();
            if (m_previewRule is not null)
                rules.Add(m_previewRule);

            rules.AddRange(m_documentRules);
            rules.Add(SingleObjectRule.Instance);
            return rules.ToArray();
        }

        public IPreviewEngineRule Preview
        {
            get => m_previewRule;
            set
            {
                // Only a null-to-null assignment is skipped; assigning the same non-null rule
                // again still restarts and raises both events.
                if (m_previewRule is null && value is null)
                    return;

                m_previewRule = value;
                Restart();
                PreviewChanged?.Invoke(this, EventArgs.Empty);
                StylesChanged?.Invoke(this, ObjectStyleEventArgs.Reset);
            }
        }

        private void OnObjectStyleCacheChanged(object sender, ObjectStyleEventArgs e)
        {
            StylesCached?.Invoke(this, e);
        }

        /// <summary>
        /// Under the lock, the old token source is cancelled and disposed, the cache is swapped for
        /// an empty one, and a new task is started unless the engine is disposed. The task does not
        /// wait for the old task to end. Its token also goes to StartNew, so a task cancelled
        /// before it begins never runs.
        /// </summary>
        private void Restart()
        {
            CancellationToken token;
            lock (m_shedulingLock)
            {
                if (m_cancellationSource is not null)
                {
                    m_cancellationSource.Cancel();
                    m_cancellationSource.Dispose();
                    m_cancellationSource = null;
                }

                ClearCache();

                if (!m_disposed)
                {
                    m_cancellationSource = new CancellationTokenSource();
                    token = m_cancellationSource.Token;
                    Task.Factory.StartNew(() =>
                    {
                        using (RuleContext context = CreateContext())
                        {
                            ProcessQueue(context, token);
                        }
                    }, token);
                }
            }
        }

        /// <summary>
        /// Blocks with no timeout until an ID arrives or the token is cancelled, then drains
        /// without blocking into a SortedSet, which removes duplicates and sorts. Example: a queue
        /// holding 7, 3, 7, 5 gives the batch 3, 5, 7. Cancellation ends the loop quietly; any
        /// other exception is logged and ends this task, and queued IDs then wait for the next
        /// Restart.
        /// </summary>
        private void ProcessQueue(RuleContext context, CancellationToken token)
        {
            try
            {
                while (m_loadingQueue.TryTake(out long id, -1, token))
                {
                    token.ThrowIfCancellationRequested();

                    var objectIds = new SortedSet<long>();
                    do
                    {
                        objectIds.Add(id);
                    }
                    while (objectIds.Count < 1000 && m_loadingQueue.TryTake(out id));

                    token.ThrowIfCancellationRequested();
                    var idsToProcess = objectIds.ToArray();

                    token.ThrowIfCancellationRequested();
                    // The returned map is discarded here. Its purpose is that GetStyles stores the
                    // results in the context's cache, which raises StylesCached.
                    context.GetStyles(idsToProcess, token);
                }
            }
            catch (OperationCanceledException)
            {
                // nothing to do here
            }
            catch (Exception e)
            {
                FeatureRegistry.Instance.LoggerFactory.CreateLogger<ObjectStyleEngine>().LogError(e, e.Message);
            }
        }

        private void InternalSetSource(IDocument document, IImage5D image, bool useAnalysis, bool restart)
        {
            // The document is compared by reference and the image by its ID. Dispose passes
            // restart = false so that no rules are reloaded.
            string imageId = image?.Id;
            bool sourceChanged = false;
            if (m_document != document)
            {
                m_document = document;
                SetDocumentOverride(document);
                sourceChanged = true;
            }

            if (m_imageId != imageId || m_useAnalysis != useAnalysis)
            {
                m_imageId = imageId;
                m_useAnalysis = useAnalysis;
                sourceChanged = true;
            }

            if (restart && sourceChanged)
                ReloadStyleRules();
        }

        private IDocument m_document;
        private string m_imageId;
        private bool m_useAnalysis;
        private string[] m_stylePropertiesToResolve;
        private IPreviewEngineRule m_previewRule;
        private CancellationTokenSource m_cancellationSource;
        private bool m_disposed;
        private List<IEngineRule> m_documentRules = new List<IEngineRule>();
        /// <summary>
        /// The queue survives restarts, so IDs queued before a restart are taken by the next task.
        /// </summary>
        private readonly BlockingCollection<long> m_loadingQueue = new BlockingCollection<long>();
        private readonly object m_shedulingLock = new object();
        private ObjectStyleMap m_styleCache = new ObjectStyleMap();
        private static readonly IEngineRule[] m_backupRules = new IEngineRule[] { SingleObjectRule.Instance };
    }

    /// <summary>
    /// Gives cached and uncached style lookups on a RuleContext. A null context gives a default
    /// style or an empty map. A context without StyleCache resolves without storing. Otherwise the
    /// cache is checked under its lock, misses are resolved and stored, and cancellation gives a
    /// default style or only the entries found in the cache. Example: 10 IDs with 4 cached,
    /// cancelled while resolving, return a map of those 4.
    /// </summary>
    public static class ObjectStyleEngineExtensions
    {
        public static ObjectStyle GetStyle(this RuleContext context, long storageObjectId, CancellationToken token)
        {
            if (context is null)
                return new ObjectStyle();
            if (context.StyleCache is null)
                return GetStyleWithoutCache(context, storageObjectId, token);

            var cache = context.StyleCache;
            lock (cache.SyncRoot)
            {
                if (cache.TryGetValue(storageObjectId, out ObjectStyle style))
                    return style;
            }

            try
            {
                ObjectStyle result = ObjectStyleRuleResolver.ResolveStyle(context, storageObjectId, token);
                cache.StoreObjectStyle(storageObjectId, result);
                return result;
            }
            catch (OperationCanceledException)
            {
                return new ObjectStyle();
            }
        }

        public static ObjectStyle GetStyle(this RuleContext context, StorageObject storageObject, CancellationToken token)
        {
            if (context is null)
                return new ObjectStyle();
            if (context.StyleCache is null)
                return GetStyleWithoutCache(context, storageObject, token);

            var cache = context.StyleCache;
            lock (cache.SyncRoot)
            {
                if (cache.TryGetValue(storageObject.Id, out ObjectStyle style))
                    return style;
            }

            try
            {
                ObjectStyle result = ObjectStyleRuleResolver.ResolveStyle(context, storageObject, token);
                cache.StoreObjectStyle(storageObject.Id, result);
                return result;
            }
            catch (OperationCanceledException)
            {
                return new ObjectStyle();
            }
        }

        /// <summary>
        /// Unlike the other lookups, this one neither reads nor writes the cache, has no
        /// null-context check, and lets OperationCanceledException reach the caller.
        /// </summary>
        public static ObjectStyle GetStyleNoCache(this RuleContext context, StorageObject storageObject, CancellationToken token)
        {
            return ObjectStyleRuleResolver.ResolveStyle(context, storageObject, token);
        }

        public static IObjectStyleMap GetStyles(this RuleContext context, IEnumerable<long> collection, CancellationToken token)
        {
            ObjectStyleMap result = new ObjectStyleMap();
            // The collection is enumerated twice, once by Any and once by the loop, so it should
            // be safe to read again.
            if (context is null || collection is null || !collection.Any())
                return result;
            if (context.StyleCache is null)
                return GetStylesWithoutCache(context, collection, token);

            var cache = context.StyleCache;
            var openIds = new List<long>();
            lock (cache.SyncRoot)
            {
                foreach (var id in collection)
                {
                    if (cache.TryGetValue(id, out ObjectStyle style))
                        result[id] = style;
                    else
                        openIds.Add(id);
                }
            }

            try
            {
                var styleLookup = ObjectStyleRuleResolver.ResolveStyles(context, openIds, token);
                foreach (var style in styleLookup)
                    result[style.Key] = style.Value;

                // Results are stored only after the whole batch is resolved, so a cancelled batch
                // stores nothing.
                cache.StoreObjectStyles(styleLookup);
            }
            catch (OperationCanceledException)
            {

            }

            return result;
        }

        public static IObjectStyleMap GetStyles(this RuleContext context, IEnumerable<StorageObject> collection, CancellationToken token)
        {
            ObjectStyleMap result = new ObjectStyleMap();
            if (context is null || collection is null || !collection.Any())
                return result;
            if (context.StyleCache is null)
                return GetStylesWithoutCache(context, collection, token);

            var cache = context.StyleCache;
            var openIds = new List<StorageObject>();
            lock (cache.SyncRoot)
            {
                foreach (var id in collection)
                {
                    if (cache.TryGetValue(id.Id, out ObjectStyle style))
                        result[id.Id] = style;
                    else
                        openIds.Add(id);
                }
            }

            try
            {
                var styleLookup = ObjectStyleRuleResolver.ResolveStyles(context, openIds, token);
                foreach (var style in styleLookup)
                    result[style.Key] = style.Value;

                cache.StoreObjectStyles(styleLookup);
            }
            catch (OperationCanceledException)
            {

            }

            return result;
        }

        private static ObjectStyle GetStyleWithoutCache(this RuleContext context, StorageObject storageObject, CancellationToken token)
        {
            try
            {
                return ObjectStyleRuleResolver.ResolveStyle(context, storageObject, token);
            }
            catch (OperationCanceledException)
            {
                return new ObjectStyle();
            }

        }

        private static ObjectStyle GetStyleWithoutCache(this RuleContext context, long storageObjectId, CancellationToken token)
        {
            try
            {
                return ObjectStyleRuleResolver.ResolveStyle(context, storageObjectId, token);
            }
            catch (OperationCanceledException)
            {
                return new ObjectStyle();
            }

        }

        private static IObjectStyleMap GetStylesWithoutCache(this RuleContext context, IEnumerable<long> collection, CancellationToken token)
        {
            IObjectStyleMap result = new ObjectStyleMap();
            try
            {
                // The result is replaced only on success, so on cancellation an empty map is
                // returned.
                result = ObjectStyleRuleResolver.ResolveStyles(context, collection, token);
            }
            catch (OperationCanceledException)
            {

            }

            return result;
        }

        private static IObjectStyleMap GetStylesWithoutCache(this RuleContext context, IEnumerable<StorageObject> collection, CancellationToken token)
        {
            IObjectStyleMap result = new ObjectStyleMap();
            try
            {
                result = ObjectStyleRuleResolver.ResolveStyles(context, collection, token);
            }
            catch (OperationCanceledException)
            {

            }

            return result;
        }
    }

    public static class ObjectStyleEngineFactory
    {
        /// <summary>
        /// A factory that returns null falls back to the default engine, and SetFactory(null)
        /// restores the default.
        /// </summary>
        public static IObjectStyleEngine Create()
        {
            return m_factory?.Create() ?? new ObjectStyleEngine();
        }

        public static void SetFactory(IObjectStyleEngineFactory factory)
        {
            m_factory = factory;
        }

        private static IObjectStyleEngineFactory m_factory;
    }
}
