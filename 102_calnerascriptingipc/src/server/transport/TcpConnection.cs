/*
 * Wraps an accepted TcpClient for the message protocol: framing is done by a
 * MessageChunkerForStream on the client's network stream. CancelConnection and Dispose both close
 * the client, which lets another thread break a blocking read.
 */
using System.Net.Sockets;
using System.Threading;
using Microsoft.Extensions.Logging;
using calnera.scripting.ipc.protocolhelper;
using calnera.scripting.ipc.protocolhelper.contracts;
using calnera.scripting.ipc.server.contracts;

namespace calnera.scripting.ipc.server.transport
{
    internal class TcpConnection : IServerConnection
    {
        /// <summary>
        /// Looks up the logger on every access instead of caching it.
        /// </summary>
        private static ILogger Log => LogManager.GetLogger(typeof(TcpConnection));
        private readonly TcpClient Connection;
        private readonly MessageChunkerForStream Chunker;

        public TcpConnection(TcpClient acceptedConnection)
        {
            Connection = acceptedConnection;
            // Disables Nagle's algorithm so small protocol messages are sent at once rather than
            // being held back to be combined.
            Connection.NoDelay = true;
            Chunker = new MessageChunkerForStream(Connection.GetStream());
        }

        public void CancelConnection()
        {
            // Called from the listener thread during shutdown while the connection thread may be
            // blocked in a read on the same stream.
            Connection.Close(); // this is used to kill connection
        }

        public void Dispose()
        {
            try
            {
                Connection.Close();
            }
            catch (System.Exception ex)
            {
                // A failing close is only logged, so Dispose does not throw.
                Log.Info("Problem with connection closing in dispose", ex);
            }
        }

        public bool ReceiveNextMessage(CancellationToken cancel, uint maxPacketSizeForRead, out byte[] receivedMsg)
        {
            return Chunker.ReceiveNextMessage(cancel, maxPacketSizeForRead, out receivedMsg);
        }

        public void SendMessage(IBinaryDataSource packet)
        {
            Chunker.SendMessage(packet);
        }
    }
}
