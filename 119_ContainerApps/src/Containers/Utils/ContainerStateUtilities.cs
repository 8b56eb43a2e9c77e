namespace ContainerApps.Containers.Utils;

using ContainerApps.Resources;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Container state utilities.
/// </summary>
internal static class ContainerStateUtilities
{
    /// <summary>
    /// Waits for a container to exit the provided state.
    /// </summary>
    /// <param name="container">Container.</param>
    /// <param name="stateToTransitionFrom">State to wait to exit.</param>
    /// <param name="timeoutInMs">Timeout in milliseconds.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>No value.</returns>
    /// <exception cref="OperationCanceledException">Operation was cancelled.</exception>
    /// <exception cref="TimeoutException">Operation timed out.</exception>
    public static async Task WaitForStateChangeAsync(IContainer container, ContainerState stateToTransitionFrom, int timeoutInMs, CancellationToken cancellationToken)
    {
        // The timeout counts wall time, including state queries, not just the delays.
        Stopwatch sw = Stopwatch.StartNew();

        // Seeding with the state to leave forces at least one wait and query before returning.
        ContainerState state = stateToTransitionFrom;
        while (state == stateToTransitionFrom)
        {
            // Polls every 100 ms; cancellation throws OperationCanceledException from the delay or
            // the query.
            await Task.Delay(100, cancellationToken);
            state = await container.GetContainerStateAsync(cancellationToken);

            // The timeout is checked after the query, so a state change seen on the last poll
            // still times out if the time has run out.
            if (sw.ElapsedMilliseconds > timeoutInMs)
            {
                throw new TimeoutException(string.Format(ResourceStrings.ContainerStateTransitionTimeout, state));
            }
        }
    }
}
