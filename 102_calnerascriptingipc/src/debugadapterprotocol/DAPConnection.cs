/*
 * Drives one debug adapter protocol session over an accepted TCP client. The constructor wraps the
 * client in a DebugConnection, subscribes to its lifecycle and message events, and starts it. Once
 * the transport reports it has started, the parent sink is told and a handshake runs
 * asynchronously, raising Launching and then LaunchSucceeded. Incoming events become
 * DebuggeeStopped and DebuggeeContinued, and the IDebugSession members turn caller commands into
 * requests. When the transport closes, SessionClosed is raised and the parent gets ConnectionDone,
 * which balances the earlier ConnectionsStarts.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using calnera.scripting.ipc.debugadapterprotocol.transport;
using Microsoft.Extensions.Logging;
using TeltaTec.Scripting.Debugging;

namespace calnera.scripting.ipc.debugadapterprotocol;

internal class DAPConnection : IDebugSession {
    private static readonly ILogger Log = LogManager.GetLogger(typeof(DAPConnection));
    private readonly DebugConnection transport;
    private readonly IConnectionSink parent;

    public DAPConnection(TcpClient conn, IConnectionSink parent) {
        // A null parent is rejected before any transport exists, since every transport handler
        // below reports to it.
        this.parent = parent ?? throw new ArgumentNullException();

        transport = new DebugConnection(conn);
        // All handlers are attached before transport.Start runs, so events raised once the
        // transport is running reach this object. ConnectionsStarts is called before the handshake
        // begins, so the parent counts the connection before any launch event is raised.
        transport.Started += (_, _) => {
            parent.ConnectionsStarts(this);
            StartDebuggerSession();
        };
        transport.ReceivedMessage += (_, msg) => HandleUnsolicitedMessageOrEvent(msg);
        transport.DetectedError += (_, ex) => parent.OnConnectionError(this, ex);
        // SessionClosed subscribers are isolated by the try block so that a throwing subscriber
        // still lets ConnectionDone run. Without it, the parent's count of live connections would
        // never drop.
        transport.Closed += (_, _) => {
            try {
                SessionClosed?.Invoke(this, EventArgs.Empty);
            } catch (Exception ex) {
                Log.Error("Internal event notification error", ex);
            }
            parent.ConnectionDone(this);
        };
        transport.Start();
    }

    /// <summary>
    /// Nothing awaits this async void method, so every failure must be handled inside it. An
    /// exception from any awaited send below ends in the catch, which logs it and cancels the
    /// connection. Steps run strictly in order: authorize, initialize, launch, debugger properties,
    /// initial breakpoints, then configurationDone.
    /// </summary>
    private async void StartDebuggerSession() {
        try {
            // The reply to this request is awaited, but its success flag is not read here.
            await transport.SendAsync(new DAPMessages.PydevdAuthorizeRequest());

            // The client declares 1-based lines and columns here, and SetbreakpointsForFile relies
            // on this when it adds one to each line.
            var initResponse = await transport.SendAsyncForceSuccess<DAPMessages.InitializeRequest, DAPMessages.InitializeResponse>(
                new DAPMessages.InitializeRequest() {
                    adapterID = "python",
                    clientID = "arivisdbg",
                    clientName = "calnera Debugger",
                    columnsStartAt1 = true,
                    linesStartAt1 = true,
                    locale = "en-gb",
                    pathFormat = "path",
                    supportsInvalidatedEvent = true,
                    supportsProgressReporting = true,
                    supportsRunInTerminalRequest = true,
                    supportsVariablePaging = true,
                    supportsVariableType = true,
                });
            await transport.SendAsyncGenericResponseForceSuccess(new DAPMessages.LaunchRequest() {
                noDebug = false,
            });
            await transport.SendAsyncGenericResponseForceSuccess(new DAPMessages.SetDebuggerPropertyRequest() {
                ideOS = "WINDOWS",
                multiThreadsSingleNotification = true,
            });

            // Subscribers fill in InitialBreakpoints during this synchronous call, and a null or
            // empty array skips the loop. Each file is sent as its own setBreakpoints request, one
            // after another.
            var launchArgs = new LaunchingEventArgs();
            Launching?.Invoke(this, launchArgs);
            if (launchArgs.InitialBreakpoints is { Length: > 0 }) {
                foreach (var breakpoints in launchArgs.InitialBreakpoints) {
                    await SetbreakpointsForFile(breakpoints);
                }
            }

            // configurationDone is sent only when the initialize reply advertised support for it.
            // A reply without success cancels the connection, and LaunchSucceeded is then not
            // raised.
            if (initResponse.supportsConfigurationDoneRequest) {
                var doneResponse = await transport.SendAsync(new DAPMessages.ConfigurationDoneRequest());
                if (!doneResponse.success) {
                    Log.Info("ConfigurationDone failed");
                    transport.CancelConnection();
                    return;
                }
            }
            
            LaunchSucceeded?.Invoke(this, EventArgs.Empty);
            Log.Info("Debug session established and configured");
        } catch (Exception ex) {
            Log.Warn("Debugger Session Start failed", ex);
            transport.CancelConnection();
        }
    }

    private async Task SetbreakpointsForFile(BreakpointsForFile breakpointsForFile) {
        await transport.SendAsyncForceSuccess<DAPMessages.SetBreakpointsRequest, DAPMessages.SetBreakpointsResponse>(new DAPMessages.SetBreakpointsRequest() {
            lines = breakpointsForFile.Lines,
            breakpoints = breakpointsForFile.Lines.Select(lineNumber => new DAPStructures.SourceBreakpoint() {
                line = lineNumber + 1
            }).ToArray(),
            source = new DAPStructures.Source() {
                path = breakpointsForFile.FilePath,
                name = Path.GetFileName(breakpointsForFile.FilePath),
            },
            sourceModified = false,
        });
    }

    /// <summary>
    /// Only stopped, continued and terminated events are acted on, and anything else passed in is
    /// ignored. A terminated event tells the transport that the coming disconnect is expected. If a
    /// subscriber throws, the error goes to the parent and the connection is cancelled.
    /// </summary>
    private void HandleUnsolicitedMessageOrEvent(ProtocolMessage msg) {
        try {
            switch (msg) {
            case Event<DAPMessages.StoppedEvent> ev:
                DebuggeeStopped?.Invoke(this, new(ev.body.reason, ev.body.allThreadsStopped));
                break;
            case Event<DAPMessages.ContinuedEvent> ev:
                DebuggeeContinued?.Invoke(this, new(ev.body.threadId, ev.body.allThreadsStopped));
                break;
            case Event<DAPMessages.TerminatedEvent>:
                transport.ExpectDisconnect();
                break;
            }
        } catch (Exception ex) {
            Log.Warn("Event handling failed", ex);
            parent.OnConnectionError(this, ex);
            transport.CancelConnection();
        }
    }

    public void CancelConnection() {
        transport.CancelConnection();
    }

    public event EventHandler<LaunchingEventArgs>? Launching;
    public event EventHandler? LaunchSucceeded;
    public event EventHandler<DebuggeeStoppedEventArgs>? DebuggeeStopped;
    public event EventHandler<DebuggeeContinuedEventArgs>? DebuggeeContinued;
    public event EventHandler? SessionClosed;

    #region IDebugSession

    void IDebugSession.StopSession() {
        CancelConnection();
    }

    /// <summary>
    /// Pause and continue send the thread id as the string "*" instead of a number, while the step
    /// requests target one given thread.
    /// </summary>
    Task IDebugSession.DebuggeePause() {
        return transport.SendAsyncGenericResponseForceSuccess(new DAPMessages.PauseRequest() {
            threadId = "*",
        });
    }

    Task IDebugSession.DebuggeeNext(int threadId) {
        return transport.SendAsyncGenericResponseForceSuccess(new DAPMessages.NextRequest() {
            threadId = threadId,
        });
    }

    Task IDebugSession.DebuggeeStepIn(int threadId) {
        return transport.SendAsyncGenericResponseForceSuccess(new DAPMessages.StepInRequest() {
            threadId = threadId,
        });
    }

    Task IDebugSession.DebuggeeStepOut(int threadId) {
        return transport.SendAsyncGenericResponseForceSuccess(new DAPMessages.StepOutRequest() {
            threadId = threadId,
        });
    }

    Task IDebugSession.DebuggeeContinue() {
        return transport.SendAsyncGenericResponseForceSuccess(new DAPMessages.ContinueRequest() {
            threadId = "*",
        });
    }

    Task IDebugSession.SetBreakpoints(BreakpointsForFile newBreakpoints) {
        return SetbreakpointsForFile(newBreakpoints);
    }

    /// <summary>
    /// Builds a snapshot one request at a time: the threads, then for each thread a stack trace
    /// limited to one frame, then the scopes and locals of that top frame. With three threads this
    /// is at most 1 + 3 × 3 = 10 round trips. An exception from any of these sends propagates to
    /// the caller.
    /// </summary>
    async Task<FullState> IDebugSession.QueryFullState() {
        var threadsResponse = await transport.SendAsyncForceSuccess<DAPMessages.ThreadsRequest, DAPMessages.ThreadsResponse>(new DAPMessages.ThreadsRequest());
        var threads = new ThreadInfo[threadsResponse.threads.Length];
        for (var i = 0; i < threadsResponse.threads.Length; ++i) {
            var stackframesResponse = await transport.SendAsyncForceSuccess<DAPMessages.StackTraceRequest, DAPMessages.StackTraceResponse>(new DAPMessages.StackTraceRequest() {
                levels = 1,
                startFrame = 0,
                threadId = threadsResponse.threads[i].id,
            });
            // Locals stay empty when the thread has no frame, when no scope is hinted "locals", or
            // when that scope has no variables.
            var localVariables = Array.Empty<VariableInfo>();
            if (stackframesResponse.stackFrames.Length > 0) {
                var scopes = await transport.SendAsyncForceSuccess<DAPMessages.ScopesRequest, DAPMessages.ScopesResponse>(new () {
                    frameId = stackframesResponse.stackFrames[0].id,
                });
                // Only the first scope hinted "locals" is read, because both break statements end
                // the search whether or not it held variables.
                foreach (var scope in scopes.scopes) {
                    if (scope.presentationHint == "locals") {
                        var variables = await transport.SendAsyncForceSuccess<DAPMessages.VariablesRequest, DAPMessages.VariablesResponse>(new DAPMessages.VariablesRequest() {
                            variablesReference = scope.variablesReference,
                        });
                        if (variables.variables is not { Length: > 0 }) {
                            break;
                        }
                        // Variables with a nonzero variablesReference have children and are
                        // dropped, so only plain values are kept.
                        localVariables = variables.variables.Where(v => v.variablesReference == 0).Select(v => new VariableInfo(v.name, v.value, v.type)).ToArray();
                        break;
                    }
                }
            }
            threads[i] = new ThreadInfo(threadsResponse.threads[i].id, threadsResponse.threads[i].name, stackframesResponse.stackFrames.Select(f => new StackFrameInfo(f.id, f.name, f.line, f.column, f.source?.path)).ToArray(), localVariables);
        }
        return new FullState(threads);
    }

    /// <summary>
    /// Uses the plain SendAsync, so a failed evaluation comes back as an error result carrying the
    /// adapter's message. A successful reply whose body is not an evaluate body is logged and
    /// reported as an internal error.
    /// </summary>
    async Task<EvaluationResult> IDebugSession.Evaluate(string expression, int? frameId) {
        var response = await transport.SendAsync(new DAPMessages.EvaluateRequest() {
            expression = expression,
            frameId = frameId,
            context = "watch",
        });
        if (!response.success) {
            return EvaluationResult.ForError(response.message);
        }
        if (response is Response<DAPMessages.EvaluateResponse> expr) {
            return EvaluationResult.ForResult(expr.body.result, expr.body.type);
        }

        Log.WarnFormat("Evaluate: unexpected response {0}", response);
        return EvaluationResult.ForError("internal error - invalid response");

    }
    
    #endregion
}
