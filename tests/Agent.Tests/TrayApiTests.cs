using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Zenlelio.PA.Infrastructure.SignalR.Client;
using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
using Zenlelio.PA.Infrastructure.SignalR.Client.Core;
using Zenlelio.PA.Infrastructure.SignalR.Client.Environment;
using Zenlelio.PA.Infrastructure.SignalR.Server;
using Zenlelio.PA.TWX.Shared.TrayIconAPI;
using Xunit;

namespace Agent.Tests
{
    public class TrayApiTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task TrayClientFindsTheAgentPortAndIsRefusedWithoutClientCertificate()
        {
            // The agent publishes its port in the registry and hosts the tray hub on loopback.
            var port = FreePort();
            new ServerPortWriter(port).Start();
            using (var server = new HubServer($"http://127.0.0.1:{port}/"))
            {
                server.Start();

                var mediator = new HubConnectionReceivedMediator();
                var messages = new HubConnectionMessageBaseListener(new HubConnectionHubMessageListener(mediator));
                var manager = new HubConnectionManager(new IHubConnectionBinder[0], new ServerPortListener(TimeSpan.FromMilliseconds(100)),
                    new HubConnectionSettings { Scheme = "http", Host = "127.0.0.1" });
                var factory = new TrayIconApiClientFactory(manager, new HubConnectionFactory(new IHubConnectionBinder[0], mediator),
                    new IHubTransportProvider[] { new DefaultTransportProvider() },
                    new TrayIconApiClientFactorySettings { ThrowOnCreateError = true }, messages);

                // The tray hub admits only clients with a valid certificate (AuthorizeCertificate).
                var ex = await Assert.ThrowsAsync<ConnectionException>(() => factory.CreateAsync());
                Assert.Contains($":{port}/", ex.ConnectionUrl);
            }
        }
    }
}
