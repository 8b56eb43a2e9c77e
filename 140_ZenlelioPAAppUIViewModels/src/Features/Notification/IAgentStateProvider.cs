/*
 * Declares a stream of connection-state changes and a Start call that takes a cancellation token.
 */
using System;
using System.Threading;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    public interface IAgentStateProvider
    {
        IObservable<IAgentConnectionState> WhenStateChanged { get; }

        void Start(CancellationToken cancellationToken);
    }
}
