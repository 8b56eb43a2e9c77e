/*
 * Serves one named-pipe client at a time on a single background thread. Each loop iteration
 * creates a pipe that allows one server instance and waits for a client while watching the
 * shutdown token. It then runs the handler synchronously on that thread until it returns or
 * throws. Connection failures go to ConnectionError, wrapped as
 * ConnectionClosedUnexpectedlyException when the pipe is no longer connected. A failure of the
 * loop itself ends the thread and goes to ServerSetupError. Dispose cancels the token, which stops
 * the wait and disconnects the current stream, and then joins the thread.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using calnera.scripting.ipc.protocolhelper;
using calnera.scripting.ipc.server.contracts;

namespace calnera.scripting.ipc.server.transport
{
    // for a very simple, but effective, multithreading server design, see
    // https://msdn.microsoft.com/en-us/library/fx6588te%28v=vs.110%29.aspx
    // "Using an Asynchronous Server Socket"
    // I can't do async due to lack of efficient async stream reading
    // it's blocking (everything is blocking here in sockets)

    internal class NamedPipeServer : IServerTransport
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(IPCServer));

        /// <summary>
        /// Cancelled only by Dispose; it both ends the accept loop and, through its callback,
        /// disconnects the active pipe.
        /// </summary>
        private readonly CancellationTokenSource shutdown = new CancellationTokenSource();

        /// <summary>
        /// Null until StartServer; a second StartServer call throws because it is set.
        /// </summary>
        private Thread serverThread;

        public event Action<IServerConnection, Exception> ConnectionError;
        public event Action<Exception> ServerSetupError;

        /// <summary>
        /// The connection string is used as the pipe name.
        /// </summary>
        public void StartServer(string connectionString, Action<IServerConnection> processMessagesUntilItThrows)
        {
            if (processMessagesUntilItThrows == null)
            {
                throw new ArgumentNullException();
            }
            if (serverThread != null)
            {
                throw new InvalidOperationException("already started");
            }
            // A background thread does not keep the process alive if Dispose is never called.
            serverThread = new Thread(() => { serverProc(connectionString, processMessagesUntilItThrows); })
            {
                IsBackground = true,
                Name = "IPC PipeSrv"
            };
            serverThread.Start();
        }

        private void serverProc(string nameOfPipe, Action<IServerConnection> processMessagesUntilItThrows)
        {
            try
            {
                // Captured by the cancel callback so that shutdown can disconnect the pipe a
                // handler is blocked on. After a client ends, it still refers to that disposed
                // stream; the callback's try absorbs the resulting exception.
                NamedPipeServerStream currentStreamForCancel = null;
                shutdown.Token.Register(() =>
                {
                    try
                    {
                        if (currentStreamForCancel?.IsConnected ?? false)
                        {
                            currentStreamForCancel?.Disconnect();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Debug("Shutdown disconnecting the stream unsuccessful (this is not a problem)", ex);
                    }
                });

                while (!shutdown.Token.IsCancellationRequested)
                {
                    // maxNumberOfServerInstances 1 allows a single instance per name at a time.
                    // The asynchronous option lets the wait for a client run through
                    // BeginWaitForConnection.
                    using (NamedPipeServerStream io = new NamedPipeServerStream(
                        nameOfPipe,
                        PipeDirection.InOut,
                        maxNumberOfServerInstances: 1,
                        transmissionMode: PipeTransmissionMode.Byte,
                        options: PipeOptions.Asynchronous
                        ))
                    {
                        Log.Debug("Waiting for next client connection on pipe " + nameOfPipe);
                        var task =
                          Task.Factory.FromAsync(
                              io.BeginWaitForConnection,
                              io.EndWaitForConnection,
                              null);
                        try
                        {
                            // Shutdown makes Wait throw OperationCanceledException. The pending
                            // connection wait is cleaned up when the using block disposes the
                            // stream.
                            task.Wait(shutdown.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        Log.Debug("Accepted new connection");
                        currentStreamForCancel = io; // register stream for cancellation
                        // Shutdown can arrive between the end of the wait and this check; the
                        // client is then dropped without running the handler.
                        if (shutdown.Token.IsCancellationRequested)
                        {
                            // cancellation was raised during wait for connection, so we don't accept connection (destructors cleanup connect attempts)
                            break;
                        }
                        else
                        {
                            // misnomer -  NamedPipeConnection is stream based, not message based on Windows (in .NET)
                            var conn = new NamedPipeConnection(io);
                            try
                            {
                                try
                                {
                                    // Runs on this thread, so no further client is accepted until
                                    // it returns or throws.
                                    processMessagesUntilItThrows(conn);
                                    // client may be disconnected
                                    try
                                    {
                                        // After the handler returns normally, the client may
                                        // already be gone, so a failing disconnect is only logged.
                                        io.Disconnect();
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Debug("Disconnect ran into an already disconnected client", e);
                                    }
                                }
                                finally
                                {
                                    try
                                    {
                                        conn.Dispose();
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warn("Connection shutdown problem", e);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    // The type test keeps an exception that is already
                                    // ConnectionClosedUnexpectedlyException from being wrapped a
                                    // second time.
                                    if (!io.IsConnected && !(ex is ConnectionClosedUnexpectedlyException))
                                    {
                                        ex = new ConnectionClosedUnexpectedlyException("Client disconnected unexpectedly", ex);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.Warn("Exception wrapping problem", e);
                                }
                                // After reporting, the loop goes on to create a pipe for the next
                                // client.
                                ConnectionError?.Invoke(conn, ex);
                            }
                            Log.Debug("Connection closed");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Named pipe server stopped", ex);
                // Reached when creating or waiting on the pipe fails; no further clients are
                // accepted after this.
                ServerSetupError?.Invoke(ex);
            }
        }

        /// <summary>
        /// also waits for all running server threads (those created by our server code when accepting a Connection)
        /// to finish
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Cancelling runs the registered callback on this thread, disconnecting a
                // connected client, and it ends the wait for a client.
                shutdown.Cancel();
            }
            catch (Exception ex)
            {
                Log.Warn("Shutdown problem in Cancel", ex);
            }
            try
            {
                // The handler runs on the server thread, so Join also waits for the current
                // client's handling to end.
                serverThread?.Join();
            }
            catch (Exception ex)
            {
                Log.Warn("Shutdown problem in Join", ex);
            }
            try
            {
                shutdown.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warn("Shutdown problem in Dispose", ex);
            }
        }
    }
}
