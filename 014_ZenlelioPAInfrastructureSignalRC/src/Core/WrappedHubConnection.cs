/*
 * A hub connection that owns a CompositeDisposable of resources tied to its lifetime and releases
 * them when disposed. Each constructor mirrors a base constructor and adds that collection.
 * Disposal raises the closed notification, disposes the collection, and then lets the base class
 * clean up.
 */
using System.Collections.Generic;
using System.Reactive.Disposables;
using Microsoft.AspNet.SignalR.Client;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Core
{
    public class WrappedHubConnection : HubConnection
    {
        private bool _disposed;

        public WrappedHubConnection(string url, CompositeDisposable disposables) : base(url)
        {
            Disposables = disposables;
        }

        public WrappedHubConnection(string url, bool useDefaultUrl, CompositeDisposable disposables) : base(url,
            useDefaultUrl)
        {
            Disposables = disposables;
        }

        public WrappedHubConnection(string url, string queryString, CompositeDisposable disposables) : base(url,
            queryString)
        {
            Disposables = disposables;
        }

        public WrappedHubConnection(string url, string queryString, bool useDefaultUrl,
            CompositeDisposable disposables) : base(url, queryString, useDefaultUrl)
        {
            Disposables = disposables;
        }

        public WrappedHubConnection(string url, IDictionary<string, string> queryString,
            CompositeDisposable disposables) : base(url, queryString)
        {
            Disposables = disposables;
        }

        public WrappedHubConnection(string url, IDictionary<string, string> queryString, bool useDefaultUrl,
            CompositeDisposable disposables) : base(url, queryString, useDefaultUrl)
        {
            Disposables = disposables;
        }

        private CompositeDisposable Disposables { get; }

        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing, so the closed notification and the
            // release of the resources happen at most once.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Closed is raised before the subscriptions are disposed, so handlers attached
                // through the collection, such as the factory's logging, still see it.
                OnClosed();
                Disposables?.Dispose();
            }

            _disposed = true;
            base.Dispose(disposing);
        }
    }
}
