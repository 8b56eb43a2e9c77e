/*
 * Runs instance segmentation by uploading the image content as a stream and returning the result
 * as a stream. ExecuteAsync rejects overlapping calls, runs ExecuteCoreAsync, and then deletes the
 * server-side run that was started. ExecuteCoreAsync waits for the service and uploads the input
 * under a random file name. It stores the returned run in the run field and polls that run's
 * progress every 250 ms while it is Running. It downloads the result only when the run reaches
 * Completed, and any other final status throws ExecutionException.
 */
using ContainerApps.AiModels.Execution.InstanceSegmentation.API.V100;
using ContainerApps.AiModels.Execution.InstanceSegmentation.API.V110;
using ContainerApps.AiModels.Execution.InstanceSegmentation.API.V120;
using ContainerApps.AiModels.Execution.InstanceSegmentation.Runner.V110;
using ContainerApps.Containers;
using Refit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ContainerApps.AiModels.Execution.InstanceSegmentation.Runner.V120
{
    public class InstanceSegmentationRunnerV120 : InstanceSegmentationRunnerV110, IInstanceSegmentationRunnerV120
    {
        /// <summary>
        /// This class's own lazy client, separate from the one the V110 base builds from the same
        /// delegate, so each level may call the delegate once.
        /// </summary>
        private readonly Lazy<IInstanceSegmentationApiV120> instanceSegmentationClient;
        /// <summary>
        /// The run started by the current execution; it is non-null from the return of StartAsync
        /// until cleanup, and the overlap check tests it.
        /// </summary>
        private PredictionRun run;

        public InstanceSegmentationRunnerV120(IContainer modelContainer, Func<IInstanceSegmentationApiV120> getInstanceSegmentationClient, int serviceAvailabilityTimeoutMs) : base(modelContainer, getInstanceSegmentationClient, serviceAvailabilityTimeoutMs)
        {
            if (getInstanceSegmentationClient is null)
            {
                throw new ArgumentNullException(nameof(getInstanceSegmentationClient));
            }

            instanceSegmentationClient = new Lazy<IInstanceSegmentationApiV120>(getInstanceSegmentationClient);
        }

        public async Task<Stream> ExecuteAsync(Stream input, string formatExtension, List<int> roi, IDictionary<string, List<int>> plane,
            int? scene, Action<double> progressCallback, CancellationToken cancellationToken)
        {
            if (run is not null)
            {
                throw new InvalidOperationException("This runner does not support concurrent executions.");
            }

            var succeeded = false;
            try
            {
                var result = await ExecuteCoreAsync(input, formatExtension, roi, plane, scene, progressCallback, cancellationToken).ConfigureAwait(false);
                succeeded = true;
                return result;
            }
            finally
            {
                // Cleanup runs after success, failure and cancellation, but only if StartAsync
                // returned a run; run is cleared before the delete, so a later call is not blocked
                // even if the delete throws.
                if (run is not null)
                {
                    var runId = run.Id;
                    run = null;
                    try
                    {
                        // A failing delete is swallowed only when the execution had already
                        // failed, so the original exception still propagates; after a success, a
                        // delete failure propagates instead of the result stream.
                        await instanceSegmentationClient.Value.DeleteAsync(runId).ConfigureAwait(false);
                    }
                    catch (Exception) when (!succeeded)
                    {
                        // The execution's own exception is the one that propagates.
                    }
                }
            }
        }

        private async Task<Stream> ExecuteCoreAsync(Stream input, string formatExtension, List<int> roi, IDictionary<string, List<int>> plane,
            int? scene, Action<double> progressCallback, CancellationToken cancellationToken)
        {
            await IsServiceAvailableForExecution(cancellationToken).ConfigureAwait(false);
            cancellationToken.Register(Cancel);

            // A fresh GUID name with the extension's leading dots removed: "czi" and ".czi" both
            // give "<guid>.czi".
            var filename = $"{Guid.NewGuid()}.{formatExtension.TrimStart('.')}";
            var streamPart = new StreamPart(input, filename);
            // Assigning run here is what lets the finally in ExecuteAsync delete the run if
            // polling later throws.
            run = await instanceSegmentationClient.Value.StartAsync(streamPart, roi, plane, scene).ConfigureAwait(false);

            InstanceSegmentationProgress progress;
            do
            {
                await Task.Delay(250, cancellationToken);
                progress = await instanceSegmentationClient.Value.GetProgressAsync(run.Id).ConfigureAwait(false);

                if (progress.Status == InstanceSegmentationStatus.Running)
                {
                    progressCallback(progress.Progress);
                }
            } while (progress.Status == InstanceSegmentationStatus.Running);

            // Catches a cancellation that arrived during the final progress request.
            cancellationToken.ThrowIfCancellationRequested();

            switch (progress.Status)
            {
                case InstanceSegmentationStatus.Error:
                    throw new ExecutionException(string.Format(Resources.ResourceStrings.InstanceSegmentationFailedWithError, progress.Details));
                case InstanceSegmentationStatus.Completed:
                    // The result is fetched here, before ExecuteAsync deletes the run.
                    return await instanceSegmentationClient.Value.GetResultAsync(run.Id).ConfigureAwait(false);
                case InstanceSegmentationStatus.Idle: // It should not be Idle at this point, but should a bug lead to this, it is better
                                                      // to throw than to pretend everything is OK.
                default:
                    throw new ExecutionException(Resources.ResourceStrings.InstanceSegmentationFailedWithoutReportingError);
            }
        }
    }
}
