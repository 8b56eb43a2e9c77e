using ContainerApps.AiModels.Execution.InstanceSegmentation.Runner.V110;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace ContainerApps.AiModels.Execution.InstanceSegmentation.Runner.V100
{
    /// <summary>
    /// Base runner contract; later versions extend it, so any implementation of a newer version
    /// must also serve these path-based calls.
    /// </summary>
    public interface IInstanceSegmentationRunner
    {
        /// <summary>
        ///     Whether the runner supports (or requires, if True) being ran concurrently with other executions
        /// </summary>
        bool SupportsConcurrentExecutions { get; }

        /// <summary>
        /// Progress is reported through the callback while the run goes on.
        /// </summary>
        Task ExecuteAsync(string[] inputs, string[] outputs, Action<double> progressCallback, CancellationToken cancellationToken);
    }
}
