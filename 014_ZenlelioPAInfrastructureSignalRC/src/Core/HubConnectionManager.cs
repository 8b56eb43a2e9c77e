/*
 * Tracks the server port reported by the port listener, turns it into a connection URL, and starts
 * connections over a given transport. The constructor starts the listener immediately and keeps
 * the latest distinct port. GetConnectionUrlAsync polls that value until it is non-zero.
 * StartConnectionAsync turns any start failure into false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
using Zenlelio.PA.Toolkit.Common;
using ILogger = NLog.ILogger;
using LogManager = NLog.LogManager;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Core
{
    public class HubConnectionManager : IHubConnectionManager
    {
        private readonly IServerPortListener _serverPortListener;
        private readonly IHubConnectionSettings _settings;
        private readonly IHubConnectionBinder[] _connectionBinders;
        /// <summary>
        /// Zero means no port is known yet. It is also reset to zero if the port stream reports an
        /// error.
        /// </summary>
        private int _mostRecentPort;
        private static readonly ILogger Log = LogManager.GetLogger("HubConnectionManager");

        public HubConnectionManager(IEnumerable<IHubConnectionBinder> connectionBinders,
            [NotNull] IServerPortListener serverPortListener,
            [NotNull] IHubConnectionSettings settings)
        {
            _serverPortListener = serverPortListener ?? throw new ArgumentNullException(nameof(serverPortListener));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));

            _connectionBinders = connectionBinders.ToArray();

            _serverPortListener.Start(CancellationToken.None);

            _serverPortListener.WhenPortReceived.DistinctUntilChanged().Subscribe(port => _mostRecentPort = port,
                error => { _mostRecentPort = 0; });
        }

        public async Task<bool> StartConnectionAsync(HubConnection connection, IClientTransport transport)
        {
            try
            {
                Log.Debug("Connecting using transport method {Name}", transport.Name);
                await connection.Start(transport);
                return true;
            }
            catch (TypeLoadException ex)
            {
                Log.Fatal(ex, "Type loader exception occured. Check the IoC Container for issues.");
            }
            catch (Exception ex)
            {
                Log.Debug("Cannot connect using {Name} - Check Trace for details.", transport.Name);
                Log.Trace(ex, "Cannot connect using {Name}", transport.Name);
            }

            return false;
        }

        public async Task<string> GetConnectionUrlAsync(CancellationToken token)
        {
            // Polls every 100 ms. The delay ignores the token, so cancellation is noticed at the
            // next check, up to about 100 ms later.
            while (_mostRecentPort == 0 && !token.IsCancellationRequested)
            {
                Log.Trace("waiting for connection to be available.");
                await Task.Delay(100);
            }

            if (token.IsCancellationRequested)
            {
                throw new TaskCanceledException("Getting URI aborted due to timeout.");
            }

            return new UriBuilder(_settings.Scheme, _settings.Host, _mostRecentPort).ToString();
        }
    }
}
