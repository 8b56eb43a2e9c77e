/*
 * Adapts a pipe stream to IServerConnection by passing receive and send to a
 * MessageChunkerForStream that frames messages on it.
 */
using System.Threading;
using calnera.scripting.ipc.protocolhelper;
using calnera.scripting.ipc.protocolhelper.contracts;
using calnera.scripting.ipc.server.contracts;

namespace calnera.scripting.ipc.server.transport
{
    internal class NamedPipeConnection : IServerConnection
    {
        private MessageChunkerForStream Chunker;

        public NamedPipeConnection(System.IO.Stream s)
        {
            Chunker = new MessageChunkerForStream(s);
        }

        /// <summary>
        /// Empty because the stream belongs to whoever created it; NamedPipeServer disposes and
        /// disconnects the pipe itself.
        /// </summary>
        public void Dispose()
        {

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
