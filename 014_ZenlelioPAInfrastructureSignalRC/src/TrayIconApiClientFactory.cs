/*
 * Builds a connected tray icon hub client. It resolves the connection URL through the connection
 * manager under a time limit, creates the hub connection and proxy, and wraps them in a
 * TrayIconApiClient. It then tries each transport from every provider until one starts. Any
 * failure disposes whatever was built and then either rethrows or returns null, as the settings
 * choose.
 */
namespace Zenlelio.PA.Infrastructure.SignalR.Client
{
    using Microsoft.AspNet.SignalR.Client;
    using Microsoft.AspNet.SignalR.Client.Transports;
    using NLog;
    using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
    using Zenlelio.PA.Infrastructure.SignalR.Client.Core;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class TrayIconApiClientFactory : ITrayIconApiClientFactory
    {
        private static readonly ILogger Log = LogManager.GetLogger("TrayIconApiClientFactory");
        private readonly IHubConnectionManager _connectionManager;
        private readonly IEnumerable<IHubTransportProvider> _transportProviders;
        private readonly TrayIconApiClientFactorySettings _settings;
        private readonly IHubConnectionMessageBaseListener _messageListener;
        private readonly IHubConnectionFactory _hubConnectionFactory;

        /// <summary>
        /// Transport connection timeout must not be less than SignalR TransportConnectTimeout internal value (4 seconds).
        /// https://github.com/SignalR/SignalR/blob/2.2.3/src/Microsoft.AspNet.SignalR.Client/Transports/ClientTransportBase.cs#L23
        /// </summary>
        private static int TRANSPORT_CONNECTION_TIMEOUT = 10000;

        public TrayIconApiClientFactory(IHubConnectionManager connectionManager, IHubConnectionFactory hubConnectionFactory, IEnumerable<IHubTransportProvider> transportProviders, TrayIconApiClientFactorySettings settings, IHubConnectionMessageBaseListener messageListener)
        {
            _connectionManager = connectionManager;
            _hubConnectionFactory = hubConnectionFactory;
            _transportProviders = transportProviders;
            _settings = settings;
            _messageListener = messageListener;
        }

        /// <inheritdoc />
        public async Task<ITrayIconApiClient> CreateAsync()
        {
            TrayIconApiClient result = null;
            HubConnection connection = null;

            try
            {
                connection = await CreateConnection().ConfigureAwait(false);

                // This object will be injected in TrayIconApiClient to proper manipulate signalR connection
                IHubProxy hubProxy = connection.CreateHubProxy("TrayIconAPIHubV1");

                result = new TrayIconApiClient(hubProxy, connection, _messageListener);
                // Set before connecting, so every transport attempt is bounded at 10 seconds.
                connection.TransportConnectTimeout = TimeSpan.FromMilliseconds(TRANSPORT_CONNECTION_TIMEOUT);
                // Called before starting, so any handlers the client registers are in place when
                // the connection starts.
                result.Subscribe(hubProxy);

                var rv = await TryConnectAsync(connection).ConfigureAwait(false);
                if (!rv)
                    throw new ConnectionException($"Failed to connect using {connection.Url}.", connection.Url);

                return result;
            }
            catch (Exception ex)
            {
                // Disposing the client also disposes its connection; the separate connection call
                // covers failures that happen before the client exists.
                result?.Dispose();
                connection?.Dispose();

                Log.Error(ex, "An error occured while creating a tray api client.");

                // throw; rethrows the original exception with its stack, for example the
                // ConnectionException or a UriFormatException; otherwise the caller gets null.
                if (_settings.ThrowOnCreateError)
                    throw;

                return null;
            }
        }

        private async Task<bool> TryConnectAsync(HubConnection connection)
        {
            // Flattened lazily, in provider order and then in each provider's own order; with
            // DefaultTransportProvider that order is WebSockets, long polling, server-sent events.
            var transports = _transportProviders
                .SelectMany(provider => provider.GetTransports());

            foreach (var transport in transports)
            {
                // Stops at the first transport that starts, and because the sequence is lazy,
                // later transports are never created. false means every transport failed or none
                // were supplied.
                if (await _connectionManager.StartConnectionAsync(connection, transport).ConfigureAwait(false))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Creates a new hub connection object by resolving the connection URL
        /// </summary>
        private async Task<HubConnection> CreateConnection()
        {
            Log.Debug("Creating new hub connection.");

            try
            {
                using (var portCancellationTokenSource = new CancellationTokenSource())
                {
                    // The URL lookup gets 500 ms less than the transport timeout: 10000 - 500 =
                    // 9500 ms.
                    portCancellationTokenSource.CancelAfter(TRANSPORT_CONNECTION_TIMEOUT - 500);

                    var rv = await _connectionManager.GetConnectionUrlAsync(portCancellationTokenSource.Token).ConfigureAwait(false);
                    return _hubConnectionFactory.Create(rv);
                }
            }
            catch (TaskCanceledException ex)
            {
                // A cancelled lookup is rethrown as UriFormatException, with the cancellation kept
                // as the inner exception.
                throw new UriFormatException("Getting URL for connection timed out. Maybe no Agent is installed.", ex);
            }
        }
    }
}
