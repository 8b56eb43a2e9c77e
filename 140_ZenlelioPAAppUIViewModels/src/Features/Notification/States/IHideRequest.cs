/*
 * Declares a stream through which a state asks to be hidden.
 */
using System;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification.States
{
    public interface IHideRequest
    {
        IObservable<IHideRequest> WhenHideRequested { get; }
    }
}
