/*
 * Declares a stream through which an object asks to become visible.
 */
using System;
using System.Reactive.Linq;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification.States
{
    public interface IVisionRequest
    {
        IObservable<IVisionRequest> WhenVisibleRequested { get; }
    }
}
