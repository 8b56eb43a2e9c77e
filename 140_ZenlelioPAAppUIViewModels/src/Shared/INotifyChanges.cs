/*
 * Declares a has-changes flag together with an untyped stream of change signals.
 */
using System;
using System.Reactive.Linq;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public interface INotifyChanges
    {
        bool HasChanges { get; }

        IObservable<object> WhenChanged { get; }
    }
}
