/*
 * Declares a way to push a connection state in from outside, together with a stream of injected
 * states.
 */
using System;
using System.Reactive.Linq;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    public interface IAgentStateInjector
    {
        IObservable<IAgentConnectionState> WhenInjected { get; }

        void Inject(IAgentConnectionState state);
    }
}
