/*
 * Declares a stream that yields a connection state on completion.
 */
using System;
using System.Reactive.Linq;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public interface IDeferredComplete
    {
        IObservable<IAgentConnectionState> WhenCompleted { get; }
    }
}
