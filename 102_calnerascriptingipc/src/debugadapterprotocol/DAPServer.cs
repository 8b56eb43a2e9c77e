/*
 * Accepts debug adapter connections on a loopback TCP port chosen by the operating system, using a
 * background thread, and reports that port through StartedOnPort. Each accepted client becomes a
 * DAPConnection that calls back through IConnectionSink. Those callbacks keep a list and a count
 * of live connections under one lock, and a manual reset event is set whenever the count is zero.
 * Dispose cancels the accept loop, joins the thread (which cancels remaining connections), and
 * then waits for every connection to report done before releasing resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Extensions.Logging;
using TeltaTec.Scripting.Debugging;

namespace calnera.scripting.ipc.debugadapterprotocol;

internal class DAPServer : IConnectionSink, IDisposable {
    public enum Accept {
        OneConnection,
        ManyConnections,
    }
    private static readonly ILogger Log = LogManager.GetLogger(typeof(DAPServer));
    private readonly Accept what;
    private Thread? serverThread;
    public event Action<Exception>? ServerSetupError;
    public event Action<int>? StartedOnPort;
    public event Action<IDebugSession>? ConnectionEstablished;
    public event Action<Exception>? ConnectionNotEstablished;
    public event Action<IDebugSession, Exception>? ConnectionError;

    public DAPServer(Accept what = Accept.OneConnection) {
        this.what = what;
    }

    /// <summary>
    /// A second call throws. The thread is a background thread, so it does not keep the process
    /// alive.
    /// </summary>
    public void Start() {
        if (serverThread != null) {
            throw new InvalidOperationException("already started");
        }
    
        serverThread = new Thread(() => ServerThread()) { 
            IsBackground = true,
            Name = "IPC TcpListen",
        };
        serverThread.Start();            
    }

    private readonly CancellationTokenSource shutdown = new();
    /// <summary>
    /// The event starts signalled because there are no connections yet, so Dispose does not block
    /// if none ever started. The same object is the lock for connectedClients and
    /// threadsStillRunning.
    /// </summary>
    private readonly ManualResetEvent allThreadsAreDone = new(initialState: true);
    private readonly List<DAPConnection> connectedClients = [];

    private void ServerThread() {
        try {
            var ip = IPAddress.Loopback;
            var listener = new TcpListener(ip, port: 0); // port == 0 means "any available port" - see https://learn.microsoft.com/de-de/dotnet/api/system.net.ipendpoint.port?view=net-8.0#remarks
            try {
                Log.DebugFormat("Prepare listening on ... {0}", ip);
                // A backlog of 5 caps the connections that are pending but not yet accepted.
                listener.Start(backlog: 5);

                var actualPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                Log.DebugFormat("Listening on {0}", actualPort);
                StartedOnPort?.Invoke(actualPort);

                while (!shutdown.Token.IsCancellationRequested) {
                    var acceptTask = listener.AcceptTcpClientAsync();

                    try {
                        // Waiting with the shutdown token lets Dispose end the wait: cancellation
                        // throws OperationCanceledException and the loop exits.
                        acceptTask.Wait(shutdown.Token);
                    } catch (OperationCanceledException) {
                        break;
                    }

                    Log.Debug("Accepted new connection");
                    var activeClient = acceptTask.Result;
                    try {
                        // The constructor starts the connection, and the sink callbacks, not this
                        // variable, keep track of it.
                        var dap = new DAPConnection(activeClient, this);
                        // the DAPConnection will send the ConnectionEstablished event when it is ready
                    } catch (Exception ex) {
                        Log.Warn("Debug connection start failed", ex);
                        try {
                            activeClient.Close();
                        } catch (Exception exShutdown) {
                            Log.Warn("Debug connection close problem after failed start", exShutdown);
                        }
                        ConnectionNotEstablished?.Invoke(ex);
                    }
                    // In single-connection mode the listener stops after the first client, even
                    // one whose start failed. The thread then blocks until shutdown, so the
                    // connection cleanup below runs only at Dispose.
                    if (what == Accept.OneConnection) {
                        Log.Debug("First connection received, accepting no more.");
                        listener.Stop();
                        shutdown.Token.WaitHandle.WaitOne();
                        break;
                    }
                }
            } finally {
                listener.Stop();
            }
        } catch (Exception ex) {
            Log.Warn("Server thread stopped", ex);
            ServerSetupError?.Invoke(ex);
        }

        // The list is copied under the lock and cancelled outside it. ConnectionDone callbacks
        // take the same lock and remove entries, so they cannot change the list during the loop.
        DAPConnection[]? snapshot = null;

        lock (allThreadsAreDone) {
            if (connectedClients.Count > 0) {
                snapshot = connectedClients.ToArray();
            }
        }

        if (snapshot != null) {
            foreach (var dapConnection in snapshot) {
                try {
                    dapConnection.CancelConnection();
                } catch (Exception ex) {
                    Log.Info("Connection shutdown hickup", ex);
                }
            }
        }
    }

    /// <summary>
    /// Order matters: the thread must be joined and all connections done before the event and token
    /// source are disposed, because ConnectionDone still sets the event. Each step is wrapped so
    /// that one failure does not skip the rest.
    /// </summary>
    public void Dispose() {
        try {
            shutdown.Cancel();
        } catch (Exception ex) {
            Log.Warn("Shutdown problem in Cancel", ex);
        }

        try {
            serverThread?.Join();
        } catch (Exception ex) {
            Log.Warn("Shutdown problem in Join", ex);
        }

        try {
            allThreadsAreDone.WaitOne();
        } catch (Exception ex) {
            Log.Warn("Shutdown problem in Join", ex);
        }

        try {
            shutdown.Dispose();
        } catch (Exception ex) {
            Log.Warn("Shutdown problem in Dispose", ex);
        }

        try {
            allThreadsAreDone.Dispose();
        } catch (Exception ex) {
            Log.Warn("Shutdown problem in event Dispose", ex);
        }
    }
    private int threadsStillRunning;

    /// <summary>
    /// The event is reset only when the count goes from zero to one. With two connections, the
    /// first ConnectionDone leaves the count at 1 and the event reset, and the second sets it.
    /// ConnectionEstablished is raised outside the lock.
    /// </summary>
    void IConnectionSink.ConnectionsStarts(DAPConnection conn) {
        lock (allThreadsAreDone) {
            connectedClients.Add(conn);
            ++threadsStillRunning;
            if (threadsStillRunning == 1) {
                allThreadsAreDone.Reset();
            }
        }
        ConnectionEstablished?.Invoke(conn);
    }
    void IConnectionSink.ConnectionDone(DAPConnection conn) {
        lock (allThreadsAreDone) {
            connectedClients.Remove(conn);

            --threadsStillRunning;
            if (threadsStillRunning == 0) {
                allThreadsAreDone.Set();
            }
        }
    }

    /// <summary>
    /// Errors are forwarded without changing the connection count, which only ConnectionDone
    /// lowers.
    /// </summary>
    void IConnectionSink.OnConnectionError(DAPConnection conn, Exception ex) {
        ConnectionError?.Invoke(conn, ex);
    }
}
