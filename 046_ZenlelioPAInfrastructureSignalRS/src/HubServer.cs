/*
 * Wraps the self-hosted OWIN web app that serves the SignalR hubs at one URL. Start launches it
 * with Startup, and Stop or Dispose release the handle it returns.
 */
using System;
using System.Reactive.Linq;

using Microsoft.AspNet.SignalR;
using Microsoft.Owin.Hosting;

using NLog;

using Zenlelio.PA.Infrastructure.SignalR.Server.Environment;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.RemoteSession;

namespace Zenlelio.PA.Infrastructure.SignalR.Server
{
    public class HubServer : IDisposable
    {
        private static readonly ILogger Log = LogManager.GetLogger("HubServer");
        /// <summary>
        /// Null until Start runs. Stop expects Start to have run first; Dispose also works when it
        /// never did.
        /// </summary>
        private IDisposable _server;

        public string Url { get; }
       
        public HubServer(string url)
        {
            Url = url ?? throw new ArgumentNullException(nameof(url));
        }

        public void Start()
        {
            Log.Debug("Starting hub server at address {Address}", Url);
            _server = WebApp.Start<Startup>(Url);
        }

        public void Stop()
        {
            Log.Debug("Stopping hub server at address {Address}", Url);
            _server.Dispose();
        }

        public void Dispose()
        {
            _server?.Dispose();
        }

    }
}
