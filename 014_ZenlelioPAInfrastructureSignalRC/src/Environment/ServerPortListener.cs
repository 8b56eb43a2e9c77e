/*
 * Polls the registry on a background task and publishes the current UDP port to subscribers at a
 * fixed interval until the cancellation token fires. Start launches the loop, and WhenPortReceived
 * exposes the subject that the loop feeds.
 */
namespace Zenlelio.PA.Infrastructure.SignalR.Client.Environment
{
    using NLog;
    using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
    using Zenlelio.PA.Toolkit.Common.Registry;
    using System;
    using System.Reactive.Subjects;
    using System.Threading;
    using System.Threading.Tasks;

    public class ServerPortListener : IServerPortListener
    {
        private static readonly ILogger Log = LogManager.GetLogger("ServerPortListener");
        private readonly TimeSpan _pollingInterval;
        /// <summary>
        /// A plain subject with no replay, so subscribers only see ports read after they subscribe.
        /// </summary>
        private ISubject<int> _whenPortReceived = new Subject<int>();

        public ServerPortListener(TimeSpan pollingInterval)
        {
            _pollingInterval = pollingInterval;
        }

        public void Start(CancellationToken cancellationToken)
        {
            Log.Debug("Launching portListener loop");

            Task.Run(async () =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    // Let it allocate locally to free resources inside the loop. It is not guaranteed that with a using this handler is retained in the stack.
                    using (var registrySession = new RegistrySession())
                    {
                        // The port is pushed on every pass even when it has not changed, so
                        // subscribers must tolerate repeated values.
                        _whenPortReceived.OnNext(registrySession.CurrentUdpPort);    
                    }

                    // Cancelling during the wait throws inside the task and ends the loop without
                    // another registry read.
                    await Task.Delay(_pollingInterval, cancellationToken).ConfigureAwait(false);
                }
            }, cancellationToken);
        }

        /// <inheritdoc />
        public IObservable<int> WhenPortReceived => _whenPortReceived;
    }
}
