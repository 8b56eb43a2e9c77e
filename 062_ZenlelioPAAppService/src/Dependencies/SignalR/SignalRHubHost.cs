/*
 * Hosts an HTTPS hub server on the loopback address. Start picks a free local port, hands it to a
 * port writer, starts the server on that port and then binds a certificate to the same address and
 * port. Stop and Dispose share the _stopped flag, so the stop sequence runs at most once, and
 * Dispose then releases the server and the cancellation source. After the first Stop, later calls
 * do nothing, even if Start has run again since.
 */
using System;
using System.Net;
using System.Threading;
using NLog;
using Zenlelio.PA.Infrastructure.SignalR.Server;
using Zenlelio.PA.Infrastructure.SignalR.Server.Environment;
using Zenlelio.PA.Infrastructure.SignalR.Server.Security;
using Zenlelio.PA.Shared.Resources;
using Zenlelio.PA.TWX.Shared.TrayIconAPI;

namespace Zenlelio.PA.App.Service.Dependencies.SignalR
{
    public class SignalRHubHost : IDisposable
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(SignalRHubHost));

        /// <summary>
        /// Cancelled once in Stop and disposed in Dispose.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        private HubServer _server;
        private PortScanner _portScanner;
        private ServerPortWriter _writer;
        private CertificateBinder _certBinder;

        private bool _stopped;

        public SignalRHubHost()
        {
            _portScanner = new PortScanner(IPAddress.Parse("127.0.0.1"));
        }

        public void Dispose()
        {
            Stop();
            // Dispose stops first and then disposes; the null-conditional call covers a host whose
            // Start never created a server.
            _server?.Dispose();
            _cts?.Dispose();
        }

        public void Start()
        {
            try
            {
                Log.Debug("Launching TrayHubHost.");

                var port = _portScanner.GetAvailablePort();

                _writer = new ServerPortWriter(port);
                _writer.Start();

                _server = new HubServer(
                    new UriBuilder() { Scheme = Uri.UriSchemeHttps, Host = "127.0.0.1", Port = port }
                        .ToString());

                _server.Start();

                // The certificate is bound to the same loopback address and port as the server,
                // and only after the server has started. If any step fails, the catch logs
                // it and rethrows it to the caller.
                _certBinder = new CertificateBinder(
                    new CertificateBinderSettings(
                        "af241d4dc34b66aaf5e52b3d3ffdd5104fb0fe53", // trayhost cert thumbprint as constant
                        IPAddress.Parse("127.0.0.1"), port, Constants.Certificate.ServerId),
                    new DefaultCertificateProvider(
                        "af241d4dc34b66aaf5e52b3d3ffdd5104fb0fe53"));  // trayhost cert thumbprint as constant

                _certBinder.Bind();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An erroc occured while starting the host.");
                // The bare throw keeps the original stack. Objects created before the failure stay
                // in their fields, so a later Dispose still stops and disposes a server that did
                // start.
                throw;
            }
        }

        public void Stop()
        {
            // Because Dispose also calls Stop, an explicit Stop followed by Dispose stops the
            // server only once.
            if (_stopped)
            {
                return;
            }

            _stopped = true;

            Log.Debug("Stopping TrayHubHost.");
            _server?.Stop();

            _cts.Cancel();
        }
    }
}
