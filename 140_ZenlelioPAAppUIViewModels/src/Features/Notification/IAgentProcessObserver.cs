/*
 * Declares whether the agent process is running now, together with a stream of changes to that
 * flag.
 */
using System;
using System.Reactive.Linq;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    public interface IAgentProcessObserver
    {
        bool IsRunning { get; }

        IObservable<bool> WhenRunningChanged { get; }
    }
}
