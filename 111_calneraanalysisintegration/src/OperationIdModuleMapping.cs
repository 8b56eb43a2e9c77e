/*
 * Maps operation identifiers to module identifiers by exact dictionary lookup. Several operations
 * share one module; for example, three of them map to "tracing".
 */
namespace calnera.analysis.integration
{
    using System.Collections.Generic;

    internal static class OperationIdModuleMapping
    {
        private const string UnknownModuleId = "Unknown Module";

        /// <summary>
        /// Uses the default string comparer, so keys must match exactly, including case.
        /// </summary>
        private static readonly Dictionary<string, string> Mapping = new()
        {
            { "calnera.analysis.segmentation.LabelImage", "exchange_objects"},
            { "calnera.analysis.tracking.Tracking", "tracking"},
            { "calnera.analysis.segmentation.NeuronTracer", "tracing"},
            { "calnera.analysis.volume.NeuronTracerFromCellBody", "tracing"},
            { "calnera.analysis.volume.SpineTracer", "tracing"},
            { "calnera.analysis.segmentation.CellposeSegmentationOperation", "deep_learning"},
            { "calnera.analysis.segmentation.DLSegmentationOperation", "deep_learning"},
            { "calnera.analysis.voxel.DLReconstructionOnnxVoxelOperation", "deep_learning"},
        };

        /// <summary>
        /// Null, empty or unlisted identifiers all return the "Unknown Module" fallback instead of
        /// throwing.
        /// </summary>
        public static string GetModuleId(string operationId)
        {
            if (string.IsNullOrEmpty(operationId))
            {
                return UnknownModuleId;
            }

            if (!Mapping.TryGetValue(operationId, out string module))
            {
                return UnknownModuleId;
            }

            return module;
        }
    }
}
