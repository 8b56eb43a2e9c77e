/*
 * Holds the settings for one script run and routes its output. The first constructor describes a
 * Python process to start, the second an external client to notify, which sets ManualStart.
 * Consumers attach through Subscribe or the events, and stdout and stderr capture depend on
 * whether those events have subscribers when the process is configured. The output and hint
 * methods log handler exceptions through IPCScriptStarter.Log instead of passing them on.
 */
using calnera.browser;
using calnera.scripting.ipc.logging;
using calnera.scripting.ipc.pythonenvironment;
using calnera.scripting.ipc.start.callvision4d;
using calnera.scripting.ipc.start.externalclient;
using Microsoft.Extensions.Logging;
using TeltaTec.Scripting.Debugging;
using System;
using System.Diagnostics;

namespace calnera.scripting.ipc.start
{
    public class IPCStartInfo
    {
        /// <summary>
        /// Both constructors set this to false, so runs built from this class use the named-pipe
        /// transport.
        /// </summary>
        public readonly bool UseTcp = false;
        public readonly bool ManualStart;
        public readonly string? ExternalClientWaiting;
        public readonly NotifyExternalWaitingClientHandler? NotifyExternal;
        public readonly IIPCEnvironment? PythonEnvironmentToUse;
        public readonly string? WorkingDirectory;
        public readonly string? PathOfPythonFile;
        public readonly string? ExtendPYTHONPATH;

        public event Action<string>? ReceivedOnStdOut;
        public event Action<string>? ReceivedHintForStdOut;
        public event Action<string>? ReceivedOnStdErr;
        public event Action<string>? ReceivedHintForStdErr;

        /// <summary>
        /// Evaluated when read; a subscriber added after the process is configured does not turn on
        /// redirection.
        /// </summary>
        public bool CaptureStdOut => ReceivedOnStdOut != null;
        public bool CaptureStdErr => ReceivedOnStdErr != null;
        /// <summary>
        /// Set only by OnErrFromProcess for non-empty lines and never reset; hints do not set it.
        /// ReportResult uses it to add its stderr notes.
        /// </summary>
        public bool ReceivedSomethingOnStdErr { get; private set; }
        public object? UserScriptContext { get; set; }
        public event Action<ScriptRunResult>? ScriptCompleted;

        /// <summary>
        /// Derived from the callback set by EnableDebug.
        /// </summary>
        public bool StartDebugSession => DebugSessionStarted != null;
        public Action<IDebugSession>? DebugSessionStarted { get; private set; }

        /// <summary>
        /// Leaves the external-client fields null.
        /// </summary>
        public IPCStartInfo(IIPCEnvironment pythonEnvironment, string workingDirectory, string pathOfPythonFile, string extendPYTHONPATH)
        {
            UseTcp = false;

            PythonEnvironmentToUse = pythonEnvironment;

            WorkingDirectory = workingDirectory;
            PathOfPythonFile = pathOfPythonFile;
            ExtendPYTHONPATH = extendPYTHONPATH;
            ManualStart = false;
        }

        /// <summary>
        /// Leaves the environment, paths and PYTHONPATH extension null; only ManualRun uses this
        /// configuration.
        /// </summary>
        public IPCStartInfo(string externalClientWaiting, NotifyExternalWaitingClientHandler notifyExternalClient)
        {
            ExternalClientWaiting = externalClientWaiting;
            NotifyExternal = notifyExternalClient;
            UseTcp = false;
            ManualStart = true;
        }

        /// <summary>
        /// The log session receives process output and hints; the other overload below receives
        /// process output and completion but no hints.
        /// </summary>
        public void Subscribe(LogScriptOutput.Session log4netSession)
        {
            ReceivedOnStdOut += log4netSession.AddStdOut;
            ReceivedOnStdErr += log4netSession.AddStdErr;
            ReceivedHintForStdOut += log4netSession.AddStdOut;
            ReceivedHintForStdErr += log4netSession.AddStdErr;
            ScriptCompleted += log4netSession.ScriptDone;
        }

        public void Subscribe(IRunningScriptOutput scriptOutput)
        {
            ReceivedOnStdOut += scriptOutput.AddStdOutText;
            ReceivedOnStdErr += scriptOutput.AddStdErrText;
            ScriptCompleted += scriptOutput.ScriptStopped;
        }

        /// <summary>
        /// May be called once; a second call throws InvalidOperationException and a null callback
        /// throws ArgumentNullException.
        /// </summary>
        public void EnableDebug(Action<IDebugSession> sessionStarted)
        {
            if (DebugSessionStarted != null)
                throw new InvalidOperationException("already enabled");

            DebugSessionStarted = sessionStarted ?? throw new ArgumentNullException();
        }

        internal void OnScriptCompleted(ScriptRunResult result)
        {
            ScriptCompleted?.Invoke(result);
        }

        public void OnStdOutFromProcess(object sender, DataReceivedEventArgs e)
        {
            var dataAsString = e.Data;
            // A null Data marks the end of the stream; empty stdout lines are still forwarded,
            // unlike in OnErrFromProcess.
            if (dataAsString == null)
                return;

            try
            {
                ReceivedOnStdOut?.Invoke(dataAsString);
            }
            catch (Exception ex)
            {
                IPCScriptStarter.Log.Warn("Reporting StdOut failed", ex);
            }
        }

        public void HintForStdOut(string msg)
        {
            try
            {
                ReceivedHintForStdOut?.Invoke(msg);
            }
            catch (Exception ex)
            {
                IPCScriptStarter.Log.Warn("Reporting hint failed", ex);
            }
        }

        public void OnErrFromProcess(object sender, DataReceivedEventArgs e)
        {
            var dataAsString = e.Data;
            // Empty lines are dropped here, so they neither reach subscribers nor set
            // ReceivedSomethingOnStdErr.
            if (dataAsString == null || string.Empty == dataAsString)
                return;

            ReceivedSomethingOnStdErr = true;
            try
            {
                ReceivedOnStdErr?.Invoke(dataAsString);
            }
            catch (Exception ex)
            {
                IPCScriptStarter.Log.Warn("Reporting StdErr failed", ex);
            }
        }

        public void HintForStdErr(string msg)
        {
            try
            {
                ReceivedHintForStdErr?.Invoke(msg);
            }
            catch (Exception ex)
            {
                IPCScriptStarter.Log.Warn("Reporting hint failed", ex);
            }
        }
    }
}
