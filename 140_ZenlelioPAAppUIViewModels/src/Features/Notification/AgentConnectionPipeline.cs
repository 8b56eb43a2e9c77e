/*
 * Turns the agent state provider's stream into a deduplicated stream of connection states and
 * reports whether startup succeeded. Start subscribes to the provider, drops states equal or
 * equivalent to Current, and sends the rest through PushState, which publishes each one and then
 * records it as Current. It then starts the provider and emits true on WhenStarted, or false if
 * anything threw.
 */
using System;
using NLog;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading;

    using Shared.Injection;

    [RegisterAs(InjectionType.Singleton, typeof(IAgentConnectionPipeline))]
    public class AgentConnectionPipeline :
        IAgentConnectionPipeline
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(AgentConnectionPipeline));

        private readonly AgentConnectionPipelineSettings _settings;
        private readonly IAgentStateProvider _stateProvider;

        private ISubject<bool> _whenStarted = new Subject<bool>();

        private ISubject<IAgentConnectionState> _whenStateChanged = new Subject<IAgentConnectionState>();

        public AgentConnectionPipeline(AgentConnectionPipelineSettings settings, IAgentStateProvider analyzer)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _stateProvider = analyzer ?? throw new ArgumentNullException(nameof(analyzer));
        }

        /// <inheritdoc />
        public void Start()
        {
            try
            {
                Log.Info("Launching Agent connection pipeline.");

                // The subscription has to exist before the provider starts: its stream is a plain
                // Subject, so any state emitted before this point, including the offline state it
                // sends at startup, would be lost.
                _stateProvider.WhenStateChanged.Subscribe(newState =>
                    {
                        // On the first state Current is null, so Equals fails and the null check
                        // skips IsEquivalent, which lets that state through.
                        if (newState.Equals(Current) || Current != null && newState.IsEquivalent(Current))
                        {
                            Log.Trace("Waiting {Duration} until next connection probe.",
                                $"{_settings.ProbingInterval.TotalMilliseconds}ms");
                        }
                        else
                        {
                            this.PushState(newState);
                        }
                    }
                );
                // With CancellationToken.None, the provider's loop is never cancelled from here.
                _stateProvider.Start(CancellationToken.None);

                // We are done - inform the outside world.
                Log.Info("Pipeline is running.");
                // WhenStarted is a plain Subject, so only code that subscribed before Start was
                // called sees this result.
                _whenStarted.OnNext(true);
            }
            catch (Exception e)
            {
                Log.Error(e);
                _whenStarted.OnNext(false);
            }
        }

        /// <inheritdoc />
        public IObservable<bool> WhenStarted => _whenStarted;

        /// <inheritdoc />
        public IAgentConnectionState Current { get; private set; }

        /// <inheritdoc />
        public IObservable<IAgentConnectionState> WhenStateChanged => _whenStateChanged;

        /// <inheritdoc />
        public void PushState(IAgentConnectionState state)
        {
            // Subscribers run before Current is updated, so inside a handler Current still holds
            // the previous state.
            _whenStateChanged.OnNext(state);
            Current = state;
        }
    }
}
