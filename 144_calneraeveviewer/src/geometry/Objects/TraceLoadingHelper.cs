/*
 * Estimates the memory a trace's cones and caps will need and books that amount for each consumer
 * through ObjectsMemoryLimits. CanLoadTrace registers the estimate only if it fits, and
 * UnLoadTrace and AllTracesUnloaded release it and reset the warning flag.
 */
using System.Linq;
using calnera.eveviewer.geometry.Objects.Geometry;
using calnera.eveviewer.geometry.Objects.Storage;
using calnera.objectstore;
using SharpDX;

namespace calnera.eveviewer.geometry.Objects
{
    public static class TraceLoadingHelper
    {
        /// <summary>
        /// Byte estimates for a single item, used by EstimateMemoryFootprint.
        /// </summary>
        private static readonly int bytesPerCap = 5_000;
        private static readonly int bytesPerCone = 8_500;
        private static readonly int bytesPerObjectMetadata = 128;
        private static bool traceLoadingWarningShown = false;

        /// <summary>
        /// Returns false without registering anything when the estimate does not fit.
        /// </summary>
        public static bool CanLoadTrace(ITraceMemoryConsumer consumer, Trace trace)
        {
            var approximateMemoryFootprint = EstimateMemoryFootprint(trace);
            if (ObjectsMemoryLimits.CanFitTraceMemory(approximateMemoryFootprint))
            {
                ObjectsMemoryLimits.RegisterTraceMemoryUse(consumer, approximateMemoryFootprint);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts one cone per connected edge strip and per component connection. A strip adds 2
        /// caps when its first start node type is known, else 0, and a connection adds 2 caps, or 1
        /// when its start node type is unknown. For example, 3 known strips plus 2 connections, one
        /// unknown, give 5 cones and 9 caps: 5*8500+9*5000=87500 plus 14*128=1792 makes 89292.
        /// </summary>
        public static long EstimateMemoryFootprint(Trace trace)
        {
            if (trace == null)
                return 0;

            int cones = 0, caps = 0;

            foreach (var component in trace.Components)
            {
                var connectedEdges = TraceGeometryBuilder.CollectConnectedEdgeInfo(component, null, Vector3.Zero);
                cones += connectedEdges.Count;
                caps += connectedEdges.Sum(strip => strip.FirstEdge.StartNode.Type == NodeType.eNodeUnknown ? 0 : 2);
            }

            cones += trace.ComponentConnections.Length;
            caps += trace.ComponentConnections.Sum(
                connection => connection.StartNode.Type == NodeType.eNodeUnknown ? 1 : 2
            );

            var geometryMemoryFootprint = cones * bytesPerCone + caps * bytesPerCap;
            var metadataFootprint      = (cones + caps) * bytesPerObjectMetadata;

            return geometryMemoryFootprint + metadataFootprint;
        }

        /// <summary>
        /// Estimates the trace again, so the trace must be unchanged since CanLoadTrace for the
        /// released amount to match the registered one.
        /// </summary>
        public static void UnLoadTrace(ITraceMemoryConsumer consumer, Trace trace)
        {
            var approximateMemoryFootprint = EstimateMemoryFootprint(trace);
            traceLoadingWarningShown = false;
            ObjectsMemoryLimits.UnregisterTraceMemoryUse(consumer, approximateMemoryFootprint);
        }

        public static void AllTracesUnloaded(ITraceMemoryConsumer consumer)
        {
            traceLoadingWarningShown = false;
            ObjectsMemoryLimits.ClearTraceMemoryUse(consumer);
        }
    }
}
