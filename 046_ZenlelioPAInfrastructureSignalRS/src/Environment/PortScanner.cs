/*
 * Finds a free TCP port on one IPv4 address by binding a throwaway stream socket to port 0 and
 * reading back the port the operating system assigned.
 */
using System.Net;
using System.Net.Sockets;
using NLog;

namespace Zenlelio.PA.Infrastructure.SignalR.Server.Environment
{
   

    public class PortScanner
    {
        private static readonly ILogger Log = LogManager.GetLogger("PortScanner");

        private readonly IPAddress _address;

        public PortScanner(IPAddress address)
        {
            _address = address;
        }

        public int GetAvailablePort()
        {
            Log.Debug("Looking for next available port");

            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP))
            {
                Log.Debug("Binding to socket at address {Address}", _address);
                // Port 0 asks the operating system to choose an unused port. The address must be
                // IPv4 to match the socket's address family.
                socket.Bind(new IPEndPoint(_address, 0));
                
                int port = ((IPEndPoint)socket.LocalEndPoint).Port;
                Log.Debug("Received available port [{Port}]", port);

                return port;
            }
        }
    }
}
