/*
 * Declares a connection state with streams for close and settings requests, plus the settable
 * flags AllowsClosing and AllowsSettings.
 */
using System;
using System.Reactive.Linq;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification.States
{
    public interface IInteractiveConnectionState : IAgentConnectionState
    {
        IObservable<IInteractiveConnectionState> WhenCloseRequested { get; }

        IObservable<IInteractiveConnectionState> WhenSettingsRequested { get; }

        bool AllowsClosing { get; set; }

        bool AllowsSettings { get; set; }
    }
}
