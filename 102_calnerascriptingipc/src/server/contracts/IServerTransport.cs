/*
 * Transport layer under the IPC server: StartServer takes a connection string and a handler that
 * is given IServerConnection instances. Failures are raised through the ConnectionError and
 * ServerSetupError events.
 */
using System;
using System.Threading;

#nullable enable
namespace calnera.scripting.ipc.server.contracts {
    interface IServerTransport : System.IDisposable {

        void StartServer(string connectionString, Action<IServerConnection> processMessagesUntilItThrows);

        event Action<IServerConnection, Exception> ConnectionError; //all exceptions except of OperationCanceledException

        event Action<Exception> ServerSetupError;

    }

    interface IServerConnection : System.IDisposable {

        /// <summary>
        /// The packet's Size and ReadInto supply the bytes to send.
        /// </summary>
        void SendMessage(calnera.scripting.ipc.protocolhelper.contracts.IBinaryDataSource packet);

        //OperationCanceledException
        bool ReceiveNextMessage(CancellationToken cancel,uint maxPacketSizeForRead, out byte[]? receivedMsg);
    }

}
