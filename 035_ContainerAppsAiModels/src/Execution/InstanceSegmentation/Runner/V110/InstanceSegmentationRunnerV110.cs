/*
 * Runs instance segmentation in a model container by sending file paths rather than file content.
 * ExecuteAsync rejects overlapping calls and delegates to ExecuteCoreAsync. ExecuteCoreAsync waits
 * for the service, maps each input and output path into the container's view, and starts one job
 * with all payloads. It then polls progress every 250 ms until the status leaves Running. The
 * final status decides the outcome: Error and Idle throw ExecutionException, and anything else
 * returns normally.
 */
using ContainerApps.AiModels.Execution.InstanceSegmentation.API.V100;
using ContainerApps.AiModels.Execution.InstanceSegmentation.API.V110;
using InstanceSegmentationPayload = ContainerApps.AiModels.Execution.InstanceSegmentation.API.V110.InstanceSegmentationPayload;
using ContainerApps.AiModels.Execution.InstanceSegmentation.Runner.V100;
using ContainerApps.Containers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ContainerApps.AiModels.Execution.InstanceSegmentation.Runner.V110
{
    public class InstanceSegmentationRunnerV110 : InstanceSegmentationRunner, IInstanceSegmentationRunnerV110
    {
        /// <summary>
        /// Created from the delegate the first time Value is read, so no client exists until an
        /// execution starts the job.
        /// </summary>
        private readonly Lazy<IInstanceSegmentationApiV110> instanceSegmentationClient;
        /// <summary>
        /// True for the whole of ExecuteAsync so that a second call on the same instance is
        /// rejected; it is reset in finally so a failed or canceled run does not block later calls.
        /// </summary>
        private bool isExecuting;

        public InstanceSegmentationRunnerV110(IContainer modelContainer, Func<IInstanceSegmentationApiV110> getInstanceSegmentationClient, int serviceAvailabilityTimeoutMs) : base(modelContainer, getInstanceSegmentationClient, serviceAvailabilityTimeoutMs)
        {
            if (getInstanceSegmentationClient is null)
            {
                throw new ArgumentNullException(nameof(getInstanceSegmentationClient));
            }

            instanceSegmentationClient = new Lazy<IInstanceSegmentationApiV110>(getInstanceSegmentationClient);
        }

        public async Task ExecuteAsync(string[] inputs, string[] outputs, List<int> regionOfInterest, IDictionary<string, List<int>> plane,
            int? scene, Action<double> progressCallback, CancellationToken cancellationToken)
        {
            if (isExecuting)
            {
                throw new InvalidOperationException("This runner does not support concurrent executions.");
            }

            isExecuting = true;

            try
            {
                await ExecuteCoreAsync(inputs, outputs, regionOfInterest, plane, scene, progressCallback, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                isExecuting = false;
            }
        }

        private async Task ExecuteCoreAsync(string[] inputs, string[] outputs, List<int> regionOfInterest, IDictionary<string, List<int>> plane,
            int? scene, Action<double> progressCallback, CancellationToken cancellationToken)
        {
            await IsServiceAvailableForExecution(cancellationToken).ConfigureAwait(false);

            var payloads = new List<InstanceSegmentationPayload>();

            // Inputs and outputs are paired by index, so outputs needs at least as many entries as
            // inputs; the same roi, plane and scene go into every payload.
            for (int i = 0; i < inputs.Count(); i++)
            {
                var payload = new InstanceSegmentationPayload(modelContainer.DirectoryMapping.MapPath(inputs[i]), modelContainer.DirectoryMapping.MapPath(outputs[i]), regionOfInterest, plane, scene);
                payloads.Add(payload);
            }

            // Registers the base class's Cancel with the token, so it is invoked if cancellation
            // is requested while the job runs.
            cancellationToken.Register(Cancel);

            await instanceSegmentationClient.Value.StartAsync(payloads).ConfigureAwait(false);

            InstanceSegmentationProgress progress;
            do
            {
                // The delay comes before each poll, so the first progress read happens about 250
                // ms after the start; a cancellation during the delay throws from here.
                await Task.Delay(250, cancellationToken);
                // Reaches the parameterless GetProgressAsync through the IInstanceSegmentationApi
                // view of the client.
                progress = await ((IInstanceSegmentationApi)instanceSegmentationClient.Value).GetProgressAsync().ConfigureAwait(false);

                if (progress.Status == InstanceSegmentationStatus.Running)
                {
                    progressCallback(progress.Progress);
                }
            } while (progress.Status == InstanceSegmentationStatus.Running);

            // Catches a cancellation that arrived during the last progress request, after the
            // final delay had already finished without throwing.
            cancellationToken.ThrowIfCancellationRequested();

            switch (progress.Status)
            {
                case InstanceSegmentationStatus.Error:
                    throw new ExecutionException(string.Format(Resources.ResourceStrings.InstanceSegmentationFailedWithError, progress.Details));
                case InstanceSegmentationStatus.Idle: // It should not be Idle at this point, but should a bug lead to this, it is better
                                                // to throw than to pretend everything is OK.
                    throw new ExecutionException(Resources.ResourceStrings.InstanceSegmentationFailedWithoutReportingError);
                // Completed and any other status that is not Running count as success.
                default:
                    return;
            }
        }
    }
}
