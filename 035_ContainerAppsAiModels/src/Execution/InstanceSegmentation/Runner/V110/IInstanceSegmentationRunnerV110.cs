/*
 * Adds a runner overload that also passes a region of interest, a plane map and an optional scene
 * alongside the input and output paths.
 */
using ContainerApps.AiModels.Execution.InstanceSegmentation.Runner.V100;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ContainerApps.AiModels.Execution.InstanceSegmentation.Runner.V110
{
    public interface IInstanceSegmentationRunnerV110 : IInstanceSegmentationRunner
    {
        Task ExecuteAsync(string[] inputs, string[] outputs, List<int> regionOfInterest, IDictionary<string, List<int>> plane, int? scene, Action<double> progressCallback, CancellationToken cancellationToken);
    }
}
