/*
 * Runs a Python script as a child process, or waits for an externally started client, and serves
 * it through an IPC server until it ends, then returns a ScriptRunResult. Run wraps RunUnchecked,
 * turns any exception into a Failed result and then raises the completion notification.
 * RunUnchecked picks the transport, optionally starts a DAP debug server and waits for its port,
 * then RunClientProcessWithIPCContext registers the script session, starts the IPCServer and hands
 * off to RunWithStartProcess or ManualRun. Those methods poll ManualResetEventSlim flags set by
 * server and transport handlers, together with the monitor's cancel state. ReportResult turns the
 * final flags and exit code into the result and the hint messages.
 */
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.scripting.ipc.debugadapterprotocol;
using calnera.scripting.ipc.logging;
using calnera.scripting.ipc.protocolhelper;
using calnera.scripting.ipc.pythonenvironment;
using calnera.scripting.ipc.server;
using calnera.scripting.ipc.server.contracts;
using calnera.scripting.ipc.server.transport;
using calnera.scripting.ipc.start.callvision4d;
using calnera.scripting.ipc.start.externalclient;
using Microsoft.Extensions.Logging;
using TeltaTec.Scripting;
using TeltaTec.Scripting.Debugging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace calnera.scripting.ipc.start
{
    /// <summary>
    /// Starts a Python process and communicated with it via IPC.
    /// For this, a pipe server is started and (potentially) the path of that pipe gets
    /// extended with PYTHONPATH to execute pythonfile.
    /// Then a python process gets started (only if execute is true).
    /// Meanwhile the IPC server waits for a pipe client (the python process)
    /// </summary>
    internal class IPCScriptStarter
    {
        /// <summary>
        /// Shared logger; IPCStartInfo also writes its handler failures through it.
        /// </summary>
        internal static readonly ILogger Log = LogManager.GetLogger(typeof(IPCScriptStarter));
        /// <summary>
        /// Variable name used in CreateProcessStartInfo both to remove the inherited search path
        /// and to set the extended one.
        /// </summary>
        private const string PYTHONPATH = "PYTHONPATH";

        /// <summary>
        /// Exceptions from RunUnchecked become a Failed result. OnScriptCompleted then gets
        /// whichever result was produced, including the debug bail-out result, and a throwing
        /// completion handler is only logged, so the returned result is unchanged.
        /// </summary>
        public static ScriptRunResult Run(IScriptingCallerManager callResolver, IPCStartInfo ipcStartInfo, IProgressMonitor monitor)
        {
            ScriptRunResult result;
            try
            {
                result = RunUnchecked(callResolver, ipcStartInfo, monitor);
            }
            catch (Exception ex)
            {
                Log.Warn("Running the script failed", ex);
                result = new ScriptRunResult(ScriptRunResult.RunResult.Failed, "Error occured during script run.");
            }

            try
            {
                ipcStartInfo.OnScriptCompleted(result);
            }
            catch (Exception ex)
            {
                Log.Warn("Internal problem", ex);
            }


            return result;
        }

        private static ScriptRunResult RunUnchecked(IScriptingCallerManager callResolver, IPCStartInfo ipcStartInfo, IProgressMonitor monitor)
        {
            Func<IServerTransport> createTransport;
            string connectionString;
            string transportTypeForClient;
            // The transport factory is invoked later, inside RunClientProcessWithIPCContext;
            // connectionString and transportTypeForClient are also handed to the client so both
            // sides use the same transport and address.
            GetConfiguration(ipcStartInfo.UseTcp, out createTransport, out connectionString, out transportTypeForClient);


            // A debug server exists only when a callback was registered through
            // IPCStartInfo.EnableDebug, and it accepts a single connection.
            DAPServer? debugConnectionServer = null;
            if (ipcStartInfo.StartDebugSession)
                debugConnectionServer = new DAPServer(DAPServer.Accept.OneConnection);

            // A using block on a null reference skips Dispose, so the non-debug path needs no
            // separate branch. Because the run call below sits inside this block, the debug server
            // lives for the whole script run.
            using (debugConnectionServer)
            {
                int? debugPort = null;
                if (debugConnectionServer != null)
                {
                    // Blocks until the server reports its port, reports an error, or the monitor
                    // is cancelled; the port is later placed on the Python command line.
                    debugPort = PrepareDebugSession(ipcStartInfo, monitor, debugConnectionServer, out bool bailOut);
                    if (bailOut)
                    {
                        Log.Info("Could not prepare debug connection, not starting script.");
                        return new ScriptRunResult(ScriptRunResult.RunResult.Failed, "Could not start script with debugging");
                    }
                }

                return RunClientProcessWithIPCContext(connectionString, transportTypeForClient, createTransport, callResolver, ipcStartInfo, monitor, debugPort);
            }
        }

        /// <summary>
        /// Handlers are attached before Start, so events raised during start are not lost. The out
        /// flag is true on cancellation or on a setup or connection error; in that case the
        /// returned port can still be -1.
        /// </summary>
        private static int PrepareDebugSession(IPCStartInfo ipcStartInfo, IProgressMonitor monitor, DAPServer debugConnectionServer, out bool failed)
        {
            int debugPort = -1;
            using var error = new ManualResetEventSlim(initialState: false);
            using var started = new ManualResetEventSlim(initialState: false);
            // The null-forgiving operator relies on StartDebugSession, which is true exactly when
            // DebugSessionStarted is set, and only that case reaches here.
            debugConnectionServer.ConnectionEstablished += ipcStartInfo.DebugSessionStarted!;
            debugConnectionServer.ConnectionNotEstablished += (ex) =>
            {
                ipcStartInfo.HintForStdErr("Debug connection could not be established.");
                error.Set();
            };
            debugConnectionServer.ServerSetupError += (ex) =>
            {
                ipcStartInfo.HintForStdErr("Preparing debug connection failed.");
                error.Set();
            };
            debugConnectionServer.StartedOnPort += (port) =>
            {
                // The port is written with Interlocked.Exchange before started is set, so the
                // waiting loop reads the reported value.
                Interlocked.Exchange(ref debugPort, port);
                started.Set();
            };

            debugConnectionServer.Start();
            // Waits in 100 ms slices so a cancel on the monitor is noticed even when neither event
            // fires; a set started event ends the wait early, while an error is seen at the next
            // check.
            while (!monitor.IsCanceled && !IsAnySet(started, error))
            {
                started.Wait(100);
            }

            // An error wins even if a port was already reported, so the script is then not
            // started.
            failed = monitor.IsCanceled || error.IsSet;
            return debugPort;
        }

        /// <summary>
        /// The script session is registered first and, as the first using declaration, disposed
        /// last. Connection and disconnection set connected and disconnected; transport setup and
        /// connection errors set two more events. These four events are the state the run methods
        /// poll. Any exception thrown here becomes a Failed result with a stderr hint.
        /// </summary>
        private static ScriptRunResult RunClientProcessWithIPCContext(string connectionString, string transportTypeForClient, Func<IServerTransport> createTransport, IScriptingCallerManager callResolver, IPCStartInfo ipcStartInfo, IProgressMonitor monitor, int? debugPort)
        {
            try
            {
                using TrackScriptContext.ActiveScriptSession scriptStopTokenSource = TrackScriptContext.RegisterScriptStart(ipcStartInfo.UserScriptContext);

                // The server gets a factory, not an instance; each call builds a new
                // APISessionOnTypes that shares callResolver and the script session.
                Func<ICallVision4dSession> createCallbackChannel = () => new APISessionOnTypes(callResolver, scriptStopTokenSource);
                monitor.Task = "Starting IPC server";
                Log.InfoFormat("Starting IPC server transport={0}", transportTypeForClient);
                var transport = createTransport();
                using var connected = new ManualResetEventSlim();
                using var disconnected = new ManualResetEventSlim();
                // using declarations dispose in reverse order, so the server is disposed before
                // the connected and disconnected events and before the script session.
                using var server = new IPCServer(transport, createCallbackChannel);

                // Local functions rather than lambdas, so the same delegates can be removed again
                // in the finally block.
                void ClientConnected(IServerConnection conn, string clientId) => connected.Set();
                void ClientDisconnected(IServerConnection conn, Exception? ex) => disconnected.Set();
                server.ClientConnected += ClientConnected;
                server.ClientDisconnect += ClientDisconnected;
                try
                {
                    using var transportSetupError = new ManualResetEventSlim();
                    using var transportConnectionError = new ManualResetEventSlim();

                    // Each transport event gets two handlers: one sets the flag the run loops
                    // poll, the other writes a log entry or user hint.
                    transport.ServerSetupError += _ => transportSetupError.Set();
                    transport.ServerSetupError += ex => ipcStartInfo.HintForStdErr("calnera Pro internal error: " + ex.Message);

                    transport.ConnectionError += (conn, ex) => transportConnectionError.Set();
                    transport.ConnectionError += (conn, ex) =>
                    {
                        // After a cancel a lost connection is expected, so it is only logged at
                        // Info and no hint reaches the user.
                        if (monitor.IsCanceled)
                        {
                            Log.Info("Internal connection problem after cancelling", ex);
                        }
                        else
                        {
                            // A closed connection whose inner exception is
                            // OperationCanceledException is reported as a response timeout, any
                            // other inner exception as a plain disconnect; both return before the
                            // generic message below.
                            if (ex is ConnectionClosedUnexpectedlyException)
                            {
                                if (ex.InnerException is OperationCanceledException)
                                {
                                    // a timeout has been detected
                                    Log.Warn("Client connection lost, it did not respond within timeout.", ex);
                                    ipcStartInfo.HintForStdErr("Client failed to respond within timeout, connection closed.");
                                }
                                else
                                {
                                    Log.Warn("Client disconnected unexpectedly.", ex);
                                    ipcStartInfo.HintForStdErr("Client disconnected unexpectedly.");
                                }

                                return;
                            }

                            Log.Warn("Lost connection to client unexpectedly", ex);
                            ipcStartInfo.HintForStdErr("Lost connection to client unexpectedly: " + ex.Message);
                        }
                    };
                    // Started only after all handlers are attached, so errors raised during setup
                    // already set their flags.
                    server.Start(connectionString);

                    // ManualStart comes from the external-client constructor of IPCStartInfo. Only
                    // ManualRun receives disconnected; the process path detects the end through
                    // HasExited instead.
                    return ipcStartInfo.ManualStart
                      ? ManualRun(ipcStartInfo.NotifyExternal, ipcStartInfo.ExternalClientWaiting,
                                  connectionString, transportTypeForClient,
                                  monitor, scriptStopTokenSource,
                                  connected, disconnected, transportSetupError, transportConnectionError)
                      : RunWithStartProcess(connectionString, transportTypeForClient, ipcStartInfo, debugPort,
                                            monitor, scriptStopTokenSource,
                                            connected, transportSetupError, transportConnectionError);
                }
                finally
                {
                    // Removes the handlers before the server is disposed at the end of the
                    // enclosing block.
                    server.ClientConnected -= ClientConnected;
                    server.ClientDisconnect -= ClientDisconnected;
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Script execution failed, error detected in IPC communication", ex);
                ipcStartInfo.HintForStdErr("Script execution failed.");

                return new ScriptRunResult(ScriptRunResult.RunResult.Failed, "Script execution failed");
            }
        }



        /// <summary>
        /// Polls every 250 ms until cancel, process exit or a transport error, signals the session
        /// stopped, kills a still-running process, and passes the flags and exit code to
        /// ReportResult. Every exception here, including the rethrown start failure, yields a
        /// "Script start failed" result.
        /// </summary>
        private static ScriptRunResult RunWithStartProcess(string connectionString, string transportTypeForClient, IPCStartInfo ipcStartInfo, int? debugConnectionPort, IProgressMonitor monitor, TrackScriptContext.ActiveScriptSession scriptStopToken, ManualResetEventSlim connected, ManualResetEventSlim transportSetupError, ManualResetEventSlim transportConnectionError)
        {
            monitor.Task = "Starting script process";
            monitor.SetWorkDone(0.1);
            Log.InfoFormat("Starting script process");
            try
            {
                ProcessStartInfo startInfo = CreateProcessStartInfo(connectionString, transportTypeForClient, ipcStartInfo, debugConnectionPort);

                Process clientProcess;
                try
                {
                    clientProcess = Process.Start(startInfo)!;
                }
                catch (Exception ex)
                {
                    // A blank FileName means the environment supplied no interpreter path;
                    // otherwise the exception message and full command line are reported. Both
                    // cases end with the preferences hint and rethrow to the outer catch.
                    if (string.IsNullOrWhiteSpace(startInfo.FileName))
                    {
                        ipcStartInfo.HintForStdErr("Path to Python executable is not configured yet. Path is empty.");
                    }
                    else
                    {
                        ipcStartInfo.HintForStdErr("Cannot start Python.");
                        ipcStartInfo.HintForStdErr("Error message: <<" + ex.Message + ">>");
                        ipcStartInfo.HintForStdErr($"Starting '{startInfo.FileName}' with arguments '{startInfo.Arguments}' in directory '{startInfo.WorkingDirectory}' did not succeed.");
                    }

                    ipcStartInfo.HintForStdErr("Please configure a proper Python Environment in the preferences.");
                    throw;
                }

                using (clientProcess)
                {
                    // Asynchronous reading may only begin on a redirected stream;
                    // CreateProcessStartInfo redirects under the same Capture flags.
                    if (ipcStartInfo.CaptureStdOut)
                    {
                        clientProcess.OutputDataReceived += ipcStartInfo.OnStdOutFromProcess;
                        clientProcess.BeginOutputReadLine();
                    }

                    if (ipcStartInfo.CaptureStdErr)
                    {
                        clientProcess.ErrorDataReceived += ipcStartInfo.OnErrFromProcess;
                        clientProcess.BeginErrorReadLine();
                    }

                    string filenameOnly = Path.GetFileName(ipcStartInfo.PathOfPythonFile);
                    Log.InfoFormat("Waiting for client process to stop");
                    monitor.Task = "Script running (" + filenameOnly + ")";
                    // connected is not part of the condition: a script that exits without ever
                    // connecting still ends the loop through HasExited, and ReportResult then adds
                    // the no-interaction note.
                    while (!monitor.IsCanceled && !clientProcess.HasExited && !IsAnySet(transportSetupError, transportConnectionError))
                    {
                        System.Threading.Thread.Sleep(250);
                    }

                    monitor.Task = "Script engine stopping (" + filenameOnly + ")";
                    // Signalled before the kill or wait below, so the host side sees the stop in
                    // both cases.
                    scriptStopToken.SignalScriptStopped();

                    int? exitCode = null;
                    // exitCode stays null when the process is killed. Example: cancel while
                    // running leads to Kill with exitCode null, but ReportResult checks cancel
                    // first and returns Cancelled.
                    if (!clientProcess.HasExited)
                    {
                        if (monitor.IsCanceled)
                        {
                            Log.Info("Killing script process after a cancel...");
                        }
                        else
                        {
                            Log.Warn("Killing script process after an error was detected...");
                        }

                        clientProcess.Kill();
                    }
                    else
                    {
                        // The parameterless WaitForExit also waits until redirected asynchronous
                        // output reaches end of stream, so the last lines are delivered before the
                        // handlers are removed below.
                        clientProcess.WaitForExit();
                        exitCode = clientProcess.ExitCode;
                    }

                    Log.InfoFormat("Script process is stopped now (exit code {0})", exitCode);

                    if (ipcStartInfo.CaptureStdOut)
                    {
                        clientProcess.OutputDataReceived -= ipcStartInfo.OnStdOutFromProcess;
                    }
                    if (ipcStartInfo.CaptureStdErr)
                    {
                        clientProcess.ErrorDataReceived -= ipcStartInfo.OnErrFromProcess;
                    }

                    // The error flags are read again here, so an error raised while the process
                    // was being stopped still counts.
                    var result = ReportResult(ipcStartInfo, connected.IsSet, monitor.IsCanceled, IsAnySet(transportSetupError, transportConnectionError), exitCode);
                    monitor.Task = "Script done";

                    return result;
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Script start failed, shutting down...", ex);
                ipcStartInfo.HintForStdErr("Script start failed.");

                return new ScriptRunResult(ScriptRunResult.RunResult.Failed, "Script start failed");
            }
        }

        /// <summary>
        /// Asks the handler to tell the waiting external client the transport type and connection
        /// string, waits up to 15 seconds for it to connect, then waits until it disconnects.
        /// Notify failure, timeout or a transport error without cancel give Failed; a cancel alone
        /// leaves the result null, so it ends as Success.
        /// </summary>
        private static ScriptRunResult ManualRun(NotifyExternalWaitingClientHandler notifyExternalPythonClient, string externalClientWaiting, string connectionString, string transportTypeForClient,
          IProgressMonitor monitor, TrackScriptContext.ActiveScriptSession scriptStopToken, ManualResetEventSlim connected, ManualResetEventSlim disconnected, ManualResetEventSlim transportSetupError, ManualResetEventSlim transportConnectionError)
        {
            Log.InfoFormat("Waiting for external client connection from ");
            monitor.Task = "Waiting for external client connection";
            monitor.SetWorkDone(0.1);

            ScriptRunResult? resultOrNullForNone = null;
            if (notifyExternalPythonClient(externalClientWaiting, transportTypeForClient, connectionString))
            {
                // Subtracting two TickCount values gives elapsed milliseconds even across the
                // counter's wrap. With timeoutInSec 15 the limit is 15000 ms, about 150 waits of
                // 100 ms.
                var startTick = Environment.TickCount;
                const int timeoutInSec = 15;
                while (!monitor.IsCanceled && !IsAnySet(connected, transportSetupError, transportConnectionError))
                {
                    connected.Wait(100);
                    if (Environment.TickCount - startTick > timeoutInSec * 1000)
                    {
                        Log.WarnFormat("External client {0} did not connect within timeout ({1} ms).", externalClientWaiting, timeoutInSec * 1000);
                        resultOrNullForNone = new ScriptRunResult(ScriptRunResult.RunResult.Failed, "External client did not connect within timeout");
                        break;
                    }
                }
            }
            else
            {
                Log.WarnFormat("Failed to notify external client '{0} 'about the available connection.", externalClientWaiting);
                resultOrNullForNone = new ScriptRunResult(ScriptRunResult.RunResult.Failed, "Failed to notify external client");
            }

            // Reached after a connection, a timeout, a notify failure or a cancel; only a real
            // connection leads to waiting for the disconnect and signalling the session stopped.
            if (connected.IsSet)
            {
                monitor.Task = "Connected, waiting for client to stop";
                Log.InfoFormat("Connected, waiting for client to stop");
                while (!monitor.IsCanceled && !IsAnySet(disconnected, transportSetupError, transportConnectionError))
                {
                    disconnected.Wait(100);
                }

                monitor.Task = "Script engine stopping";
                scriptStopToken.SignalScriptStopped();
                monitor.Task = "Script done";
            }
            else
            {
                // Here SignalScriptStopped is not called; the session is still disposed when
                // RunClientProcessWithIPCContext leaves its try block.
                Log.InfoFormat("Not waiting for manual client connection anymore");
            }

            // A transport error before or during the connection fails the run, unless it was
            // cancelled (as in ReportResult).
            if (resultOrNullForNone == null && !monitor.IsCanceled && IsAnySet(transportSetupError, transportConnectionError))
            {
                resultOrNullForNone = new ScriptRunResult(ScriptRunResult.RunResult.Failed, "Script failed, a connection error was detected");
            }

            // An earlier timeout or notify failure is kept even if a transport error was also
            // raised.
            var result = resultOrNullForNone ?? new ScriptRunResult(ScriptRunResult.RunResult.Success, "Script done");
            return result;
        }

        /// <summary>
        /// Checks run in order: cancel, then connection error, then exit code. Example: exit code
        /// 1, stderr output and no connection give the stdout text "Script failed, process finished
        /// with exit code 1. See error message(s). Script did not interact with" followed by the
        /// product name, and the stderr text ending "See error message(s) above."
        /// </summary>
        private static ScriptRunResult ReportResult(IPCStartInfo ipcStartInfo, bool connected, bool cancelled, bool connectionErrorDetected, int? processExitCodeOrNullForKilled)
        {
            if (cancelled)
            {
                ipcStartInfo.HintForStdOut("Script cancelled!");
                Log.InfoFormat("Client script got cancelled");
                return new ScriptRunResult(ScriptRunResult.RunResult.Cancelled, "Script cancelled!");
            }

            if (connectionErrorDetected)
            {
                ipcStartInfo.HintForStdOut("Script failed! A connection error was detected.");
                ipcStartInfo.HintForStdErr("Script failed! A connection error was detected.");
                Log.InfoFormat("Client script failed due to connection error.");
                return new ScriptRunResult(ScriptRunResult.RunResult.Failed, "Script failed, a connection error was detected");
            }

            ScriptRunResult result;
            if (processExitCodeOrNullForKilled is int exitCode)
            {
                if (exitCode == 0)
                    result = new ScriptRunResult(ScriptRunResult.RunResult.Success, "Script completed, process finished with exit code 0.", exitCode);
                else
                    result = new ScriptRunResult(ScriptRunResult.RunResult.Failed, $"Script failed, process finished with exit code {exitCode}.", exitCode);
            }
            else
            {
                result = new ScriptRunResult(ScriptRunResult.RunResult.Failed, "Script failed (no exit code).");
            }


            // Two copies, because the stdout and stderr texts get different suffixes.
            var stdoutMsg = result.Message;
            var stderrMsg = result.Message;

            if (ipcStartInfo.ReceivedSomethingOnStdErr)
            {
                Append(ref stdoutMsg, "See error message(s).");
                Append(ref stderrMsg, "See error message(s) above.");
            }

            if (!connected)
            {
                // The product name comes from the executing assembly's AssemblyProductAttribute;
                // "Vision4d" is used when the attribute is absent.
                string product = (Assembly.GetExecutingAssembly().GetCustomAttribute(typeof(AssemblyProductAttribute)) as AssemblyProductAttribute)?.Product ?? "Vision4d";
                Append(ref stdoutMsg, "Script did not interact with " + product + ".");
            }


            ipcStartInfo.HintForStdOut(stdoutMsg);
            // A successful run writes to stderr only when the script itself wrote there.
            if (ipcStartInfo.ReceivedSomethingOnStdErr || result.Result != ScriptRunResult.RunResult.Success)
            {
                ipcStartInfo.HintForStdErr(stderrMsg);
            }

            IPCScriptStarter.Log.Info(stdoutMsg);
            return result;
        }

        /// <summary>
        /// Joins with a single space; a null message is replaced by the addition.
        /// </summary>
        private static void Append(ref string? msgOrNull, string addToMsg)
        {
            if (msgOrNull == null)
                msgOrNull = addToMsg;
            else
                msgOrNull += " " + addToMsg;
        }

        /// <summary>
        /// With a debug port the script runs under debugpy from the built-in location; a missing
        /// directory is only logged and the start goes ahead. The configured environment then
        /// decides interpreter, working directory and arguments.
        /// </summary>
        private static ProcessStartInfo CreateProcessStartInfo(string connectionString, string transportTypeForClient, IPCStartInfo ipcStartInfo, int? debugConnectionPort)
        {
            var startInfo = new ProcessStartInfo();

            PythonStartCommand command;
            if (debugConnectionPort.HasValue)
            {
                var debugPyPath = BuiltInPythonLocations.PathToDebugPy;
                if(!Directory.Exists(debugPyPath))
                    Log.WarnFormat("Directory '{0}' does not exist", debugPyPath);
                command = PythonStartCommand.ForDebugWithDebugPy(debugPyPath, debugConnectionPort.Value, ipcStartInfo.PathOfPythonFile);
            }
            else
            {
                command = PythonStartCommand.ForPythonFile(ipcStartInfo.PathOfPythonFile);
            }

            /*
             * ApplyForRun gets: 
             * The python environment that needs to be used (graphically configured)
             * The working directory
             * A command to execute (which can only be a python file at the moment)
             * 
             * ApplyForRun sets how python path, working directory, arguments are populated
             * so that the process can be run
             */
            ipcStartInfo.PythonEnvironmentToUse!.ApplyForRun(ipcStartInfo.WorkingDirectory, command, out var pathToPython, out var workingDirectory, out var arguments);
            // These three values come unchanged from ApplyForRun.
            startInfo.FileName = pathToPython;
            startInfo.Arguments = arguments;
            startInfo.WorkingDirectory = workingDirectory;
            Log.InfoFormat("Start Process exe='{0}' args='{1}' working directory='{2}'", startInfo.FileName, startInfo.Arguments, startInfo.WorkingDirectory);

            // Without shell execution, EnvironmentVariables and stream redirection take effect;
            // shell execution would not allow them.
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;

            /*
             * The python process also needs a way to identify the "client", i.e. to find the server it should connect to.
             * This is done via several environment variables
             */
            startInfo.EnvironmentVariables["VISIONVR_IPC_CONNECTIONSTRING"] = connectionString;
            // Both go to the child only through its environment; the connection string is a pipe
            // name or TCP port, as chosen in GetConfiguration.
            startInfo.EnvironmentVariables["VISION4D_IPC_TRANSPORTTYPE"] = transportTypeForClient;

            // in case the Python from graphical preferences is used:
            // unset variables that could interfere with built in python/venv resolution
            if (ipcStartInfo.PythonEnvironmentToUse.Type == TeltaTec.Scripting.PythonEnvironment.PythonEnvironmentType.BuiltIn)
            {
                // Removes inherited settings for the built-in interpreter; PYTHONNOUSERSITE=1
                // stops Python from adding the user site-packages directory.
                startInfo.EnvironmentVariables.Remove(PYTHONPATH);
                startInfo.EnvironmentVariables.Remove("PYTHONHOME");
                startInfo.EnvironmentVariables.Remove("VIRTUAL_ENV");
                startInfo.EnvironmentVariables["PYTHONNOUSERSITE"] = "1";
            }
            
            /*
             * Some system packages have Python in their path and or define the environment variable PYTHONPATH
             * If we start Python via an executable, we need to make sure that our location where we put the
             * "pyvision4d" package has precedence over the system packages.
             */
            string? extendPath = ipcStartInfo.ExtendPYTHONPATH;
            // A developer build writes the API package into the built-in site-packages before
            // each start (GenerateCodeLocallyForDevelopers); another Python finds it there
            // through PYTHONPATH.
            if (ipcStartInfo.PythonEnvironmentToUse.Type != TeltaTec.Scripting.PythonEnvironment.PythonEnvironmentType.BuiltIn && DeveloperBuild.IsDeveloperBuild)
            {
                // Example on Windows: extendPath "C:\a" becomes "C:\a;" followed by the built-in
                // site-packages path.
                extendPath = string.IsNullOrWhiteSpace(extendPath) ? BuiltInPythonLocations.PathToSitePackages : extendPath + Path.PathSeparator + BuiltInPythonLocations.PathToSitePackages;
            }
            if (!string.IsNullOrWhiteSpace(extendPath))
            {
                string pathExtension = extendPath!;
                // This reads the host process's PYTHONPATH, not startInfo's copy, so a value
                // removed above for the built-in environment is added back here. The new entry
                // goes after the existing path, joined with the platform's path separator.
                var currentPath = Environment.GetEnvironmentVariable(PYTHONPATH);
                if (!string.IsNullOrEmpty(currentPath))
                {
                    // Example on Linux: host PYTHONPATH "/x" and extension "/y" give "/x:/y".
                    pathExtension = currentPath + Path.PathSeparator + pathExtension;
                }

                // Replaces any PYTHONPATH the child would otherwise inherit.
                startInfo.EnvironmentVariables[PYTHONPATH] = pathExtension;
                Log.InfoFormat("Starting with {0}={1}", PYTHONPATH, pathExtension);
            }
            else
            {
                Log.InfoFormat("Starting with unchanged {0}", PYTHONPATH);
            }

            // some configurations might switch this on, ensure normal processing of print
            startInfo.EnvironmentVariables["PYTHONUNBUFFERED"] = "TRUE";

            // no one else uses anything else, use UTF-8
            startInfo.EnvironmentVariables["PYTHONIOENCODING"] = "utf-8";

            // UTF-8 decoding matches PYTHONIOENCODING set above.
            if (ipcStartInfo.CaptureStdOut)
            {
                startInfo.RedirectStandardOutput = true;
                startInfo.StandardOutputEncoding = Encoding.UTF8;
            }

            if (ipcStartInfo.CaptureStdErr)
            {
                startInfo.RedirectStandardError = true;
                startInfo.StandardErrorEncoding = Encoding.UTF8;
            }
            return startInfo;
        }

        /// <summary>
        /// True when at least one event is set; an empty argument list gives false.
        /// </summary>
        private static bool IsAnySet(params ManualResetEventSlim[] events)
        {
            return events.Any(e => e.IsSet);
        }

        /// <summary>
        /// Called once per run. TCP uses the fixed string "5000"; the named pipe name gets a fresh
        /// Guid each call, so runs started one after another use distinct pipe names.
        /// </summary>
        private static void GetConfiguration(bool useTcp, out Func<IServerTransport> createTransport, out string connectionString, out string transportTypeForClient)
        {
            if (useTcp)
            {
                createTransport = () => new TcpServer();
                connectionString = "5000";
                transportTypeForClient = "tcp";
            }
            else
            {
                createTransport = () => new NamedPipeServer();
                connectionString = "CalneraVision4dPythonPipe" + Guid.NewGuid().ToString();
                transportTypeForClient = "namedpipe";
            }
        }
    }
}
