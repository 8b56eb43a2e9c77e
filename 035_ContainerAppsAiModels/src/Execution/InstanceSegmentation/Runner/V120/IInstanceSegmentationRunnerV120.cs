/*
 * Adds a stream-based runner overload that takes input data with its format extension and returns
 * the result as a stream, instead of taking output paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ContainerApps.AiModels.Execution.InstanceSegmentation.Runner.V120
{
    public interface IInstanceSegmentationRunnerV120 : ContainerApps.AiModels.Execution.InstanceSegmentation.Runner.V110.IInstanceSegmentationRunnerV110
    {
        Task<Stream> ExecuteAsync(Stream input, string
            formatExtension, List<int> roi, IDictionary<string, List<int>> plane, int? scene, Action<double> progressCallback, CancellationToken cancellationToken);
    }
}
