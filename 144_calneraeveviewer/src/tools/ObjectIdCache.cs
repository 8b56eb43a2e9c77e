using System.Collections.Concurrent;

namespace calnera.eveviewer.tools
{
    /// <summary>
    /// Cache for object IDs. We use a dictionary to cache the object IDs of the geometric objects in the viewer. This significantly improves performance.
    /// </summary>
    internal class ObjectIdCache
    {
        /// <summary>
        /// The viewer model
        /// </summary>
        private EveViewerModel viewerModel;

        /// <summary>
        /// We use a dictionary with a concurrent access to the cache, since we want to be able to read and write in parallel
        /// </summary>
        private ConcurrentDictionary<int, long> cache = new ConcurrentDictionary<int, long>();

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="viewerModel">the viewer model</param>
        public ObjectIdCache(EveViewerModel viewerModel)
        {
            this.viewerModel = viewerModel;
        }

        /// <summary>
        /// Gets the object ID for a given geo ID
        /// </summary>
        /// <param name="geoId"></param>
        /// <returns></returns>
        public long GetObjectId(int geoId)
        {
            long objectId;

            //look up the geoId in the cache
            if (cache.TryGetValue(geoId, out objectId))
            {
                // successfully read
                return objectId;
            }
            else
            {
                // if geoId has not been cached yet, use the EVE model to retrieve the object id and then add it to the cache
                objectId = viewerModel.GetObjectId(geoId);
                // The indexer overwrites, so two threads that miss at the same time both query the
                // model, and the last write wins with no error.
                cache[geoId] = objectId;
                return objectId;
            }
        }
    }
}
