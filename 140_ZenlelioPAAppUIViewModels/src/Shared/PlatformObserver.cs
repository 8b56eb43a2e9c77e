/*
 * Relays platform connection changes: each NotifyConnected call pushes its value to
 * WhenPlatformConnectedChanged subscribers.
 */
using System;
using System.Reactive.Subjects;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    [RegisterAs(InjectionType.Singleton, typeof(IPlatformObserver))]
    public class PlatformObserver : IPlatformObserver
    {
        public void NotifyConnected(bool connected)
        {
            _whenPlatformConnectedChanged.OnNext(connected);
        }

        public IObservable<bool> WhenPlatformConnectedChanged => _whenPlatformConnectedChanged;
        /// <summary>
        /// The subject keeps no last value, so late subscribers miss earlier calls, and repeated
        /// equal values are all delivered.
        /// </summary>
        private ISubject<bool> _whenPlatformConnectedChanged = new Subject<bool>();
    }
}
