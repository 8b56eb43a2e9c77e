/*
 * Creates hub connections that log their lifecycle and push every received raw payload into the
 * shared broadcaster, where later stages decode it. For each URL it builds a WrappedHubConnection
 * and gives it a CompositeDisposable that collects the Rx subscriptions on the connection's
 * events. Disposing the connection therefore detaches them all. Logging and forwarding are wired
 * before the injected binders run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Microsoft.AspNet.SignalR.Client;
using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
using Zenlelio.PA.Toolkit.Common;
using ILogger = NLog.ILogger;
using LogManager = NLog.LogManager;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Core
{
    public class HubConnectionFactory : IHubConnectionFactory
    {
        private readonly IHubConnectionReceivedBroadcaster _broadcaster;
        private readonly IEnumerable<IHubConnectionBinder> _binders;
        private static readonly ILogger Log = LogManager.GetLogger("HubConnectionFactory");

        public HubConnectionFactory(IEnumerable<IHubConnectionBinder> binders,
            [NotNull] IHubConnectionReceivedBroadcaster broadcaster)
        {
            _broadcaster = broadcaster ?? throw new ArgumentNullException(nameof(broadcaster));
            // The binders are copied to an array once, so every Create call applies the same
            // binders in the same order. A null sequence throws here.
            _binders = binders.ToArray();
        }

        public HubConnection Create(string url)
        {
            Log.Debug("Creating new hub connection for Url {Url}", url);

            // The connection receives this collection before any subscription is added to it. Its
            // disposal later unhooks each handler added below.
            var disposables = new CompositeDisposable();
            var connection = new WrappedHubConnection(url, disposables);

            disposables.Add(Observable.FromEvent(handler => connection.Closed += handler,
                    handler => connection.Closed -= handler)
                .Subscribe(d => Log.Debug("[Closed] {Url}", url)));

            disposables.Add(Observable.FromEvent(handler => connection.Reconnecting += handler,
                    handler => connection.Reconnecting -= handler)
                .Subscribe(d => Log.Debug("[Reconnecting] {Url}", url)));

            disposables.Add(Observable.FromEvent(handler => connection.ConnectionSlow += handler,
                    handler => connection.ConnectionSlow -= handler)
                .Subscribe(d => Log.Debug("[ConnectionSlow] {Url}", url)));

            disposables.Add(Observable.FromEvent(handler => connection.Reconnected += handler,
                    handler => connection.Reconnected -= handler)
                .Subscribe(d => Log.Debug("[Reconnected] {Url}", url)));

            disposables.Add(Observable.FromEvent<StateChange>(handler => connection.StateChanged += handler,
                    handler => connection.StateChanged -= handler)
                .Subscribe(state => Log.Debug("[StateChanged] {Url}, Old: {@Old}, New: {@New}", url, state.OldState,
                    state.NewState)));

            // Full content is logged only at Trace level. The text is then pushed to the
            // broadcaster on the thread that raised the event.
            disposables.Add(Observable.FromEvent<string>(handler => connection.Received += handler,
                    handler => connection.Received -= handler)
                .Subscribe(s =>
                {
                    Log.Debug("[Received] {Url}, Trace contains full details.", url);
                    Log.Trace("[Received] {Url}, Content {Content}", url, s);
                    _broadcaster.Push(s);
                }));

            // Details are written only at Trace level. The exception is neither rethrown nor
            // passed downstream.
            disposables.Add(Observable.FromEvent<Exception>(handler => connection.Error += handler,
                    handler => connection.Error -= handler)
                .Subscribe(d =>
                {
                    Log.Warn("[Error] {Url}. Check Trace for full details.", url);
                    Log.Trace(d, "[Error] {Url}", url);
                }));

            Log.Trace("Applying binders to connection.");
            // Binders run last, in the order supplied, on the already wired connection.
            foreach (IHubConnectionBinder binder in _binders)
            {
                Log.Trace("Binding {Type} to connection.", binder.GetType());
                binder.Bind(connection);
            }

            return connection;
        }
    }
}
