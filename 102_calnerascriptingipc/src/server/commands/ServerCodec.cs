/*
 * Frames the server side of one connection: sending fills a single reused MessageBuilder with
 * type, command, cookie and payloads and hands it to the connection. Receiving turns a timeout
 * into a cancellation token and turns a closed connection into
 * ConnectionClosedUnexpectedlyException, so callers only get a message or an exception.
 */
using System;
using System.Threading;
using calnera.scripting.ipc.protocol;
using calnera.scripting.ipc.protocolhelper;
using calnera.scripting.ipc.server.contracts;

namespace calnera.scripting.ipc.server.commands
{
    /// <summary>
    /// CAN ONLY BE USED BY A SINGLE THREAD! (its state will always point into the wrong buffer otherwise)
    /// </summary>
    internal class ServerCodec
    {
        private readonly IServerConnection Connection;

        /// <summary>
        /// Reused for every send; each SendResponse overwrites all four fields before sending.
        /// </summary>
        private readonly MessageBuilder msg = new MessageBuilder();

        public ServerCodec(IServerConnection connection)
        {
            Connection = connection;
        }

        /// <summary>
        /// Casts the enums to their byte values and forwards to the byte overload.
        /// </summary>
        public void SendResponse(ushort cookie, MessageType messageType, CommandId commandId, params byte[][] payloads)
        {
            SendResponse(cookie, (byte) messageType, (byte) commandId, payloads);
        }

        public void SendResponse(ushort cookie, byte messageType, byte commandId, params byte[][] payloads)
        {
            msg.MessageType = messageType;
            msg.CommandId = commandId;
            msg.Cookie = cookie;
            msg.Payloads = payloads;
            Connection.SendMessage(msg);
        }

        /// <summary>
        /// With a timeout of 5 seconds the token is cancelled after 5 s. TimeSpan.MaxValue creates
        /// no source, and CancellationToken.None is used, so the wait never times out.
        /// </summary>
        public void ReceiveRequest(TimeSpan timeout, uint maxPacketSizeForRead, out byte[] msg, string hintForExpected)
        {
            CancellationTokenSource cts = null;
            if (TimeSpan.MaxValue != timeout)
            {
                cts = new CancellationTokenSource();
            }
            // A using block accepts a null resource, so the no-timeout case needs no separate
            // branch.
            using (cts)
            {
                cts?.CancelAfter(timeout);
                if (!Connection.ReceiveNextMessage(cts?.Token ?? CancellationToken.None, maxPacketSizeForRead, out msg))
                {
                    // A false result means the peer closed the stream; the hint names what was
                    // awaited, for example a HELLO request.
                    throw new ConnectionClosedUnexpectedlyException("client disconnected, expected " + hintForExpected);
                }
            }
        }
    }
}
