/*
 * Accepts TCP clients on the loopback address, at the port given as the connection string, and
 * runs each client on its own background thread. Connections are registered in connectedClients
 * and counted under a lock on allThreadsAreDone. The event is reset when the count goes from 0 to
 * 1 and set when it returns to 0. On shutdown the listener thread leaves the accept loop, closes
 * every registered connection so blocked handlers fail, and waits on the event until every
 * connection thread has deregistered. Dispose cancels and joins the listener thread, so it returns
 * only after all connection threads ended.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Extensions.Logging;
using calnera.scripting.ipc.server.contracts;

namespace calnera.scripting.ipc.server.transport
{
    // for a very simple, but effective, multithreading server design, see
    // https://msdn.microsoft.com/en-us/library/fx6588te%28v=vs.110%29.aspx
    // "Using an Asynchronous Server Socket"
    // I can't do async due to lack of efficient async stream reading
    // it's blocking (everything is blocking here in sockets)
    //
    internal class TcpServer : IServerTransport
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(TcpServer));

        private readonly CancellationTokenSource shutdown = new CancellationTokenSource();
        /// <summary>
        /// Holds exactly the connections whose thread is registered; changed and read only under
        /// the lock on allThreadsAreDone.
        /// </summary>
        readonly List<TcpConnection> connectedClients = new List<TcpConnection>();
        private Thread serverThread;

        /// <summary>
        /// Always equal to connectedClients.Count while the lock is held.
        /// </summary>
        private int threadsStillRunning = 0;

        /// <summary>
        /// Starts signaled, so shutdown with no client connected does not block.
        /// </summary>
        private System.Threading.ManualResetEvent allThreadsAreDone = new ManualResetEvent(true);

        public event Action<IServerConnection, Exception> ConnectionError;
        public event Action<Exception> ServerSetupError;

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
            // Parsed on the caller's thread: text such as "70000" or "abc" throws here, before any
            // thread starts.
            var port = ushort.Parse(connectionString);
            serverThread = new Thread(() => { ServerThread(port, processMessagesUntilItThrows); })
            {
                IsBackground = true,
                Name = "IPC TcpListen"
            };
            serverThread.Start();
        }

        private void ServerThread(ushort port, Action<IServerConnection> processMessagesUntilItThrows)
        {
            try
            {
                // Only the local machine can connect.
                var ep = IPAddress.Loopback;
                var l = new TcpListener(ep, port);
                try
                {
                    Log.Debug("Prepare listen on ..." + ep?.ToString() + ":" + port);
                    // A backlog of 5 pending connections.
                    l.Start(5);
                    Log.Debug("Listening");
                    while (!shutdown.Token.IsCancellationRequested)
                    {
                        var listenerTask = l.AcceptTcpClientAsync();
                        try
                        {
                            // Shutdown makes Wait throw OperationCanceledException and the loop
                            // breaks. A failed accept throws AggregateException instead, which
                            // leaves through the outer catch as ServerSetupError.
                            listenerTask.Wait(shutdown.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        Log.Debug("Accepted new connection");

                        // Wait returned without throwing, so the task has completed and Result
                        // does not block.
                        TcpClient accepted = listenerTask.Result;
                        var connection = new TcpConnection(accepted);
                        try
                        {
                            // Registered before its thread starts, so a shutdown right after this
                            // still sees and closes the connection. If the thread cannot start,
                            // the catch undoes the registration.
                            ThreadStarts(connection);
                            new Thread(() => { ProcessConnection(connection, processMessagesUntilItThrows); })
                            {
                                IsBackground = true,
                                Name = "IPC TcpClientConn"
                            }.Start();
                        }
                        catch (Exception ex)
                        {
                            // shutdown of connection
                            ThreadDone(connection);
                            Log.Warn("Connection thread start failed", ex);
                            // I don't think it's allowed to throw an exception to a ConnectionError subscriber, better safe than sorry
                            try
                            {
                                connection.Dispose();
                            }
                            catch (Exception ex2)
                            {
                                Log.Warn("Connection close failed after failed start", ex2);
                            }
                            ConnectionError?.Invoke(connection, ex);

                        }
                    } // cancellationToken
                } // l, server listening socket
                finally
                {
                    l.Stop();
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Server thread stopped", ex);
                ServerSetupError?.Invoke(ex);
            }

            // wait for all threads to end, this forces class-level-scope-destroyed-after-dispose situation (see fuzz testing in TcpServerFuzzTest.DontCrashServerFuzzySendData)
            TcpConnection[] copyOfConnectedClients = null;
            // Copied under the lock and then closed outside it, because a connection thread calls
            // ThreadDone, which takes the same lock.
            lock (allThreadsAreDone) // all delegates accessing the list will first have to get the lock too
            {
                if (connectedClients.Count > 0)
                {
                    copyOfConnectedClients = connectedClients.ToArray();
                }
            }
            // List.ToArray() makes copy of shallow objects, but connectedClients owns all conncetions, so this is not interlocked anymore

            if (copyOfConnectedClients != null)
            {
                // shutdown all ongoing connections, otherwise allThreadsAreDone.WaitOne() below will wait till infinity (this is in line with the python API, see stop_vision4d_interprocess_server)
                foreach (var conn in copyOfConnectedClients)
                {
                    try
                    {
                        // Closing the client makes the handler's blocked read fail, so its thread
                        // reaches ThreadDone.
                        conn.CancelConnection();
                    }
                    catch (Exception ex)
                    {
                        Log.Info("Connection shutdown hickup", ex);
                    }
                }
            }

            // Blocks until the last connection thread has deregistered and set the event.
            allThreadsAreDone.WaitOne();
        }

        private void ThreadStarts(TcpConnection conn)
        {
            lock (allThreadsAreDone)
            {
                // register thread
                connectedClients.Add(conn);
                threadsStillRunning++;
                // Only the change from 0 to 1 resets the event; later clients leave it reset.
                if (threadsStillRunning == 1)
                {
                    allThreadsAreDone.Reset(); // very first client
                }
            }
        }

        private void ThreadDone(TcpConnection conn)
        {
            lock (allThreadsAreDone)
            {
                // deregister thread
                connectedClients.Remove(conn);
                threadsStillRunning--;
                // Only the change back to 0 signals the event that the shutdown path waits on.
                if (threadsStillRunning == 0)
                {
                    allThreadsAreDone.Set(); // last client
                }
            }
        }

        /// <summary>
        /// Body of each connection thread. The using block disposes the connection before
        /// ConnectionError is raised, so subscribers receive a closed connection.
        /// </summary>
        private void ProcessConnection(TcpConnection connection, Action<IServerConnection> processMessagesUntilItThrows)
        {
            try
            {
                using (connection)
                {
                    processMessagesUntilItThrows(connection);
                    Log.Debug("Connection closed by server");
                }
            }
            catch (Exception ex) // connection may get closed by client without warning, so simply catch all
            {
                Log.Debug("Connection closed", ex);
                try
                {
                    ConnectionError?.Invoke(connection, ex);
                }
                catch (Exception ex2)
                {
                    Log.Warn("ConnectionError subscriber failed", ex2);
                }
            }
            try
            {
                // Reached on every path, so the count always drops even when the handler or a
                // subscriber failed.
                ThreadDone(connection);
            } catch (Exception ex)
            {
                Log.Error("internal problem", ex);
            }
        }

        public void Dispose()
        {
            // Important: if this function throws, we are screwed up :)
            try
            {
                shutdown.Cancel();
            }
            catch (Exception ex)
            {
                Log.Warn("Shutdown problem in Cancel", ex);
            }
            try
            {
                // Join returns only after the listener thread's final WaitOne, so no connection
                // thread is left when the event is disposed below.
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
            try
            {
                allThreadsAreDone.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warn("Shutdown problem in event Dispose", ex);
            }
        }
    }
}
