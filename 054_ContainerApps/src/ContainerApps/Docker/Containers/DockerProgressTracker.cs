using ContainerApps.Containers;
using ContainerApps.Resources;
using ContainerApps.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ContainerApps.Docker.Containers
{
    /// <summary>
    /// Class that tracks the progress of a Docker operation that is divided in layers.
    /// </summary>
    public class DockerProgressTracker : IImageLayerProgressTracker
    {
        /// <summary>
        /// Keys are layer ids; values are the latest status text for that layer.
        /// </summary>
        internal IDictionary<string, string> layersStatus { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Only these exact statuses count as finished; every other status counts as still in
        /// progress.
        /// </summary>
        private static readonly HashSet<string> CompleteStatusMessages = new HashSet<string>
        {
            "Pull complete", "Already exists",
        };

        /// <inheritdoc />
        public void UpdateImageLayerStatus(string layerId, string pullStatus)
        {
            if (string.IsNullOrEmpty(layerId))
            {
                // Messages without a layer id, such as overall status lines, are not tracked as
                // layers.
                return;
            }

            if (layersStatus.TryGetValue(layerId, out _))
            {
                layersStatus[layerId] = pullStatus;
            }
            else
            {
                // Not atomic with the lookup, so the indexer is used to add or overwrite safely
                // when two first updates for one layer arrive together.
                layersStatus[layerId] = pullStatus;
            }
        }

        /// <inheritdoc />
        public BasicProgress GetProgress()
        {
            string GetProgressMessage(int completedLayers, int allLayers)
            {
                return string.Format(
                    ResourceStrings.ImageOperationProgressMessage,
                    completedLayers,
                    allLayers);
            }

            int allLayers = layersStatus.Count;
            // Avoids division by zero before any layer is known; reports 0 of 0.
            if (allLayers <= 0)
            {
                return new BasicProgress(0, GetProgressMessage(0, 0));
            }

            int completedLayers = layersStatus.Count(l => CompleteStatusMessages.Contains(l.Value));

            // For example 3 of 4 completed layers gives 75.0.
            return new BasicProgress(
                100.0 * completedLayers / allLayers,
                GetProgressMessage(completedLayers, allLayers));
        }
    }
}
