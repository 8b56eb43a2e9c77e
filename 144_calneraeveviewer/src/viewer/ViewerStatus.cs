/*
 * Collects loading state for the viewer's status display. It subscribes to progress events from an
 * EveModel and object loading events from the viewer model, keeps the latest cache info and
 * progress values, and raises ViewerStatusChanged after each update. Free removes both
 * subscriptions. The parameterless instance has no sources, so its properties fall back to their
 * defaults: current-timepoint object loading counts as finished, and object loading, mesh status
 * and prefetching report nothing.
 */
using System;
using System.Linq;
using calnera.eve;
using calnera.eve.data;
using calnera.eve.model;
using calnera.eveviewer.geometry.Objects.Strategies;

namespace calnera.eveviewer.viewer
{
    class ViewerStatus
    {
        private readonly EveModel m_loadingProgressSource;
        private readonly EveViewerModel m_objectsStateSource;
        private readonly IObjectDisplayStrategy m_strategy;

        /// <summary>
        /// Each read creates a new instance without sources, so it never receives events.
        /// </summary>
        public static ViewerStatus Empty => new ViewerStatus();

        public ViewerStatus()
        {
        }

        public ViewerStatus(EveModel loadingProgressSource, EveViewerModel objectsStateSource, IObjectDisplayStrategy strategy)
        {
            m_loadingProgressSource = loadingProgressSource;
            m_loadingProgressSource.ProgressChanged += InternalModel_ProgressChanged;

            m_objectsStateSource = objectsStateSource;
            m_strategy = strategy;

            m_objectsStateSource.ObjectHandler.ObjectLoadingStateChanged += ObjectHandler_ObjectLoadingStateChanged;
        }

        public bool IsObjectLoadingCurrentTimepointFinished => m_objectsStateSource?.ObjectHandler?.IsObjectLoadingCurrentTimepointFinished ?? true;

        public bool IsLoadingObjects => m_objectsStateSource?.ObjectHandler?.IsObjectJobRunning ?? false;

        public bool IsLoadingCurrentTimepoint { get; private set; }

        public LoadingStatus MeshLoadingStatus => m_strategy?.GetLoadingStatus() ?? default(LoadingStatus);

        public bool IsPrefetchingTimepoints
        {
            get
            {
                if (CacheInfo == null)
                    return false;

                var frames = CacheInfo.CachedFrames;
                // Counts frames with the Loaded or Float flag and compares them with frames that
                // are not only fallback. For example, with 3 non-fallback frames and 2 loaded
                // ones, 2 < 3 gives true.
                var loadedOrFallbackFrames = frames.Count(frame => frame.State.HasFlag(CachedFrameState.Loaded) || frame.State.HasFlag(CachedFrameState.Float));
                var framesWithMissingData = frames.Count(frame => !frame.IsOnlyFallback);

                return loadedOrFallbackFrames < framesWithMissingData;
            }
        }

        public float ProgressCurrentTimepoint { get; private set; }

        public float ProgressPrefetching { get; private set; }

        public VoxelCacheClientInfo CacheInfo { get; private set; }

        public void Free()
        {
            if (m_loadingProgressSource != null)
            {
                m_loadingProgressSource.ProgressChanged -= InternalModel_ProgressChanged;
            }

            if (m_objectsStateSource != null)
            {
                // ObjectHandler is dereferenced here without the null checks that the properties
                // above use.
                m_objectsStateSource.ObjectHandler.ObjectLoadingStateChanged -= ObjectHandler_ObjectLoadingStateChanged;
            }
        }

        public event EventHandler ViewerStatusChanged;

        public void Clear()
        {
            // Clearing CacheInfo makes IsPrefetchingTimepoints false until the next progress event
            // sets it again.
            CacheInfo = null;
            ViewerStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        internal static long GetGlobalVramUseForData()
        {
            long vramSum = 0;

            var info = GlobalVoxelCache.Instance.GetVoxelCacheInfo(true);
            foreach (var client in info.Clients)
            {
                // Per client, the block count times channels times volume size, plus channels
                // times fallback size. For example, 2×2×2 blocks, 1 channel, a 4×4×4 volume and an
                // 8×8×8 fallback give 8·64 + 512 = 1024.
                long blockCountPerChannel = client.BlockCountX * client.BlockCountY * client.BlockCountZ;
                long fallbackSizePerChannel = client.FallbackSizeX * client.FallbackSizeY * client.FallbackSizeZ;

                long voxelDims = client.ChannelCount * client.VolumeSizeX * client.VolumeSizeY * client.VolumeSizeZ;

                vramSum += blockCountPerChannel * voxelDims + (client.ChannelCount * fallbackSizePerChannel);
            }
            return vramSum;
        }

        private void ObjectHandler_SurfaceCreationStateChanged(object sender, EventArgs e)
        {
            ViewerStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ObjectHandler_ObjectLoadingStateChanged(object sender, EventArgs e)
        {
            ViewerStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        private void InternalModel_ProgressChanged(object sender, calnera.eve.ProgressChangedEventArgs e)
        {
            // Only the first cache entry is used. Events that arrive while no cache exists are
            // dropped without raising ViewerStatusChanged.
            var caches = m_loadingProgressSource.GetCacheInfo();
            if (caches.Count == 0)
            {
                return;
            }

            var first = caches.First();

            switch (e.ChangeType)
            {
                case ProgressChangeType.LoadStart:
                    IsLoadingCurrentTimepoint = true;
                    this.CacheInfo = first.Value;
                    break;
                case ProgressChangeType.LoadEnd:
                    IsLoadingCurrentTimepoint = false;
                    this.CacheInfo = first.Value;
                    break;
                case ProgressChangeType.PrefetchingProgressed:
                    this.ProgressPrefetching = e.ProgressPrefetch;
                    this.CacheInfo = first.Value;
                    break;
                // LoadingProgressed updates only the progress value and leaves CacheInfo as it
                // was.
                case ProgressChangeType.LoadingProgressed:
                    ProgressCurrentTimepoint = e.Progress;
                    break;
            }

            ViewerStatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
