using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Sockets;

namespace ContainerApps.Utils;

/// <summary>Helps provide ports</summary>
public static class TcpPortProvider
{
    /// <summary>Gets the next free TCP port</summary>
    /// <returns></returns>
    /// <exception cref="SocketException">Could not bind to a new port</exception>
    /// <exception cref="ObjectDisposedException">Socket was disposed</exception>
    [ExcludeFromCodeCoverage]
    public static int GetNextPort()
    {
        using Socket socket = new(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        // Port 0 lets the OS pick a free ephemeral port on loopback.
        socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        var localEndPoint = (IPEndPoint)socket.LocalEndPoint;
        // The socket is disposed on return, so another process may take the port before the caller
        // binds it.
        return localEndPoint.Port;
    }
}
