/*
 * Runs instance segmentation through a service inside the model's container and reports progress
 * until the job ends. ExecuteAsync rejects overlapping calls and delegates to ExecuteCoreAsync.
 * ExecuteCoreAsync first waits in IsServiceAvailableForExecution until the service is not Running,
 * then maps paths into the container, starts the job and polls its status. Cancelling the token
 * stops local polling and also fires Cancel, which asks the service to abort. One lazily created
 * client serves all of these calls.
 */
using ContainerApps.AiModels.Execution.InstanceSegmentation.API.V100;
using ContainerApps.Containers;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ContainerApps.AiModels.Execution.InstanceSegmentation.Runner.V100
{
    /// <inheritdoc cref="IInstanceSegmentationRunner"/>
    public class InstanceSegmentationRunner : IInstanceSegmentationRunner
    {
        internal const int ProgressPollingFrequencyMs = 250;
        /// <summary>
        /// Limit, in milliseconds, for how long IsServiceAvailableForExecution keeps polling before
        /// it throws TimeoutException.
        /// </summary>
        internal readonly int serviceAvailabilityTimeoutMs;
        internal readonly IContainer modelContainer;
        private readonly Lazy<IInstanceSegmentationApi> instanceSegmentationClient;
        /// <summary>
        /// True for the duration of one ExecuteAsync call, so a second call made before the first
        /// completes is rejected.
        /// </summary>
        private bool isExecuting;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstanceSegmentationRunner"/> class.
        /// </summary>
        /// <param name="modelContainer">Model container.</param>
        /// <param name="getInstanceSegmentationClient">Function to provide an instance segmentation client.</param>
        /// <param name="serviceAvailabilityTimeoutMs">Start execution timeout in milliseconds.</param>
        public InstanceSegmentationRunner(IContainer modelContainer, Func<IInstanceSegmentationApi> getInstanceSegmentationClient, int serviceAvailabilityTimeoutMs)
        {
            this.modelContainer = modelContainer ?? throw new ArgumentNullException(nameof(modelContainer));
            if (getInstanceSegmentationClient == null)
            {
                throw new ArgumentNullException(nameof(getInstanceSegmentationClient));
            }
            // Required up front because every input and output path is translated through this
            // mapping before it reaches the service.
            if (modelContainer.DirectoryMapping == null)
            {
                throw new ArgumentNullException("Container must have mapped directories.");
            }
            // The client is built on first use, which is the first availability poll, and then
            // reused.
            instanceSegmentationClient = new Lazy<IInstanceSegmentationApi>(getInstanceSegmentationClient);
            this.serviceAvailabilityTimeoutMs = serviceAvailabilityTimeoutMs;
        }

        /// <inheritdoc/>
        public bool SupportsConcurrentExecutions => false;

        /// <inheritdoc/>
        public async Task ExecuteAsync(string[] inputs, string[] outputs, Action<double> progressCallback, CancellationToken cancellationToken)
        {
            if (isExecuting)
            {
                throw new InvalidOperationException("This runner does not support concurrent executions.");
            }

            isExecuting = true;

            try
            {
                await ExecuteCoreAsync(inputs, outputs, progressCallback, cancellationToken);
            }
            finally
            {
                // Cleared in finally so a failed or cancelled run does not block later runs.
                isExecuting = false;
            }
        }

        private async Task ExecuteCoreAsync(string[] inputs, string[] outputs, Action<double> progressCallback, CancellationToken cancellationToken)
        {
            await IsServiceAvailableForExecution(cancellationToken);

            // The service receives only container-side paths, never the caller's original ones.
            var payload = new InstanceSegmentationPayload(
                inputs.Select(i => modelContainer.DirectoryMapping.MapPath(i)).ToArray(),
                outputs.Select(o => modelContainer.DirectoryMapping.MapPath(o)).ToArray());

            // A cancellation during start or polling therefore also tells the service to stop its
            // job.
            cancellationToken.Register(Cancel);

            await instanceSegmentationClient.Value.StartAsync(payload);

            InstanceSegmentationProgress progress;

            while (true)
            {
                // Delay throws on cancellation, which ends the loop. The first status is read only
                // after one interval.
                await Task.Delay(ProgressPollingFrequencyMs, cancellationToken);
                progress = await instanceSegmentationClient.Value.GetProgressAsync();
                // Any status other than Running ends polling. The callback only sees values
                // reported while Running, so a final completion value is not forwarded.
                if (progress.Status != InstanceSegmentationStatus.Running)
                {
                    break;
                }
                progressCallback(progress.Progress);
            }

            // Catches a cancellation that arrived after the last delay, so it surfaces as
            // cancellation rather than as the service's status.
            cancellationToken.ThrowIfCancellationRequested();

            switch (progress.Status)
            {
                case InstanceSegmentationStatus.Error:
                    throw new ExecutionException(string.Format(Resources.ResourceStrings.InstanceSegmentationFailedWithError, progress.Details));
                // Ending in Idle also counts as failure. Statuses handled by neither case let the
                // method return normally.
                case InstanceSegmentationStatus.Idle:
                    throw new ExecutionException(Resources.ResourceStrings.InstanceSegmentationFailedWithoutReportingError);
            }
        }

        /// <summary>
        /// Polls every 500 ms until the status is anything but Running. Other exceptions propagate
        /// at once. With a 2000 ms limit, a busy service is polled roughly at 500, 1000, 1500, 2000
        /// and 2500 ms before the strict greater-than check throws.
        /// </summary>
        internal async Task IsServiceAvailableForExecution(CancellationToken cancellationToken)
        {
            var sw = Stopwatch.StartNew();
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(500, cancellationToken);
                try
                {
                    var progress = await instanceSegmentationClient.Value.GetProgressAsync();
                    if (CanStartExecution(progress.Status))
                    {
                        break;
                    }
                    else if (sw.ElapsedMilliseconds > serviceAvailabilityTimeoutMs)
                    {
                        // Reached when the service answers but stays Running past the limit.
                        throw new TimeoutException(Resources.ResourceStrings.CouldNotStartNewInstanceSegmentationExecution);
                    }
                }
                catch (HttpRequestException)
                {
                    // An unreachable service is retried the same way, with a different timeout
                    // message.
                    if (sw.ElapsedMilliseconds > serviceAvailabilityTimeoutMs)
                    {
                        throw new TimeoutException(Resources.ResourceStrings.CouldNotReachInstanceSegmentationService);
                    }
                }
            }
        }

#pragma warning disable RS1029 // Do not use 'async void' methods, when expecting someone else handle a fault
        /// <summary>
        /// This is async void so it can be passed to CancellationToken.Register. Because nothing
        /// awaits it, every exception is swallowed here instead of escaping unobserved.
        /// </summary>
        internal async void Cancel()
        {
            try
            {
                await instanceSegmentationClient.Value.CancelAsync();
            }
            catch
            { }
        }
#pragma warning restore RS1029 // Do not use 'async void' methods, when expecting someone else handle a fault

        /// <summary>
        /// Only Running blocks a new start, so Idle, Error and any other status count as free.
        /// </summary>
        private static bool CanStartExecution(InstanceSegmentationStatus status)
        {
            return status != InstanceSegmentationStatus.Running;
        }
    }
}
