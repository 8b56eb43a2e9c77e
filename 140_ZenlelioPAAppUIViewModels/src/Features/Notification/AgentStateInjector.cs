/*
 * Feeds connection states from outside sources into one observable stream, which the state
 * provider forwards into its own. Inject rejects null, logs the state's runtime type and emits the
 * state at once on a plain Subject, so a state injected before anyone subscribes to WhenInjected
 * never reaches later subscribers.
 */
using System;
using System.Reactive.Subjects;
using NLog;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    /// <summary>
    ///     A component to inject states into the <see cref="AgentStateProvider" /> from external sources.
    /// </summary>
    [RegisterAs(InjectionType.Singleton, typeof(IAgentStateInjector))]
    public class AgentStateInjector :
        IAgentStateInjector
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(AgentStateInjector));

        private ISubject<IAgentConnectionState> _whenInjected = new Subject<IAgentConnectionState>();

        /// <inheritdoc />
        public IObservable<IAgentConnectionState> WhenInjected => _whenInjected;

        /// <inheritdoc />
        public void Inject(IAgentConnectionState state)
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            Log.Debug("Injecting state {Type}", state.GetType());
            _whenInjected.OnNext(state);
        }
    }
}
