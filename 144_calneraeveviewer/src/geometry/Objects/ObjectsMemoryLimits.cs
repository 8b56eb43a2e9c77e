using calnera.eve.Rendering;
using calnera.eveviewer.preferences;
using calnera.eveviewer.util;
using calnera.eveviewer.viewer;
using calnera.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace calnera.eveviewer.geometry.Objects
{
    /// <summary>
    /// Status of the object memory.
    /// </summary>
    static class ObjectsMemoryLimits
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ObjectsMemoryLimits));

        /// <summary>
        /// Size of the memory allocated for traces in the object memory.
        /// </summary>
        static long totalMemoryUsedForTraces = 0;

        /// <summary>
        /// Trace memory used by each registered consumer.
        /// </summary>
        static ConcurrentDictionary<ITraceMemoryConsumer, long> traceMemoryPerConsumer =
            new ConcurrentDictionary<ITraceMemoryConsumer, long>();

        public static event EventHandler TraceMemoryUseChange;

        /// <summary>
        /// Registers a consumer of trace memory without knowing the exact amount of memory.
        /// This call counters potential memory checkes owned to this consumer having no memory.
        /// </summary>
        /// <param name="consumer"></param>
        public static void RegisterTraceMemoryConsumer(ITraceMemoryConsumer consumer)
        {
            // A new consumer starts at zero use, and TryAdd leaves an existing entry unchanged.
            traceMemoryPerConsumer.TryAdd(consumer, 0);
        }

        /// <summary>
        /// The given consumer is no longer using trace memory. Trigger clean up.
        /// </summary>
        /// <param name="consumer"></param>
        public static void DeregisterTraceMemoryConsumer(ITraceMemoryConsumer consumer)
        {
            // Use is removed from the total before the entry is dropped, since clearing needs the
            // recorded amount.
            ClearTraceMemoryUse(consumer);
            traceMemoryPerConsumer.TryRemove(consumer, out _);
        }

        /// <summary>
        /// for internal use only (see TraceCollection).
        /// </summary>
        /// <param name="bytes"></param>
        internal static void RegisterTraceMemoryUse(ITraceMemoryConsumer consumer, long bytes)
        {
            // The total is updated unsynchronised, unlike the per-consumer dictionary; a consumer
            // that was never registered still counts towards the total.
            totalMemoryUsedForTraces += bytes;
            TraceMemoryUseChange?.Invoke(null, EventArgs.Empty);
            if (traceMemoryPerConsumer.TryGetValue(consumer, out var consumerMemoryUse))
            {
                // TryUpdate fails when another thread changed the value first, and the update is
                // then dropped.
                traceMemoryPerConsumer.TryUpdate(consumer, consumerMemoryUse + bytes, consumerMemoryUse);
            }
        }
        internal static void UnregisterTraceMemoryUse(ITraceMemoryConsumer consumer, long bytes)
        {
            totalMemoryUsedForTraces -= bytes;
            TraceMemoryUseChange?.Invoke(null, EventArgs.Empty);
            if (traceMemoryPerConsumer.TryGetValue(consumer, out var consumerMemoryUse))
            {
                // Per-consumer use is clamped at zero, so removing more than was recorded does not
                // go negative.
                traceMemoryPerConsumer.TryUpdate(consumer, Math.Max(0, consumerMemoryUse - bytes), consumerMemoryUse);
            }
        }

        /// <summary>
        /// Removes the memory use of the given consumer from the global use.
        /// </summary>
        /// <param name="consumer"></param>
        internal static void ClearTraceMemoryUse(ITraceMemoryConsumer consumer)
        {
            if (traceMemoryPerConsumer.TryGetValue(consumer, out var consumerMemoryUse))
            {
                // Clamped at zero so a consumer's recorded use cannot drive the total negative.
                // Per-consumer values are kept, so clearing twice subtracts twice.
                totalMemoryUsedForTraces = Math.Max(0, totalMemoryUsedForTraces - consumerMemoryUse);
                TraceMemoryUseChange?.Invoke(null, EventArgs.Empty);
            }
        }

        internal static long GetMemoryLimitForTraces()
        {
            return (long)(GetTotalObjectMemoryLimit() * PerformancePreferences.Current.ObjectsMemoryReservedForTracesRatio);
        }

        internal static long GetMemoryLimitForMeshes()
        {
            // Traces only take their reserved share when some consumer actually holds traces;
            // otherwise meshes may use the whole limit.
            bool secondMemoryConsumerExists = traceMemoryPerConsumer.Keys.Any(c => c.HasTraces());
            long totalLimit = GetTotalObjectMemoryLimit();
            if (secondMemoryConsumerExists)
            {
                return (long)(totalLimit * (1f - PerformancePreferences.Current.ObjectsMemoryReservedForTracesRatio));
            }
            return totalLimit;
        }

        internal static bool CanFitTraceMemory(long newFaceMemory)
        {
            long memoryLimit = GetMemoryLimitForTraces();

            // Fits when the new amount together with current use stays at or below the trace
            // share.
            if (totalMemoryUsedForTraces + newFaceMemory <= memoryLimit)
            {
                return true;
            }

            return false;
        }

        private static long GetTotalObjectMemoryLimit()
        {
            long memoryLimit = PerformancePreferences.Current.MaxCacheSizeTotal;
            long memoryLimitEve = PrimitiveMemoryManagerInfo.MemoryLimitInBytes;
            var globalVRAMUsageForData = ViewerStatus.GetGlobalVramUseForData();

            // The lower of the cache limit and the render memory limit, minus VRAM already used
            // for image data; this can be negative.
            long minMemoryLimit = Math.Min(memoryLimit, memoryLimitEve) - globalVRAMUsageForData;
            return minMemoryLimit;
        }
    }
}
