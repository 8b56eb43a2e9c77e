/*
 * Starts listeners for external Python clients, but only when the preference allows external
 * connections, and turns each connection request they raise into a scheduled script job. One
 * hidden-window listener is started per window class name, and each is disposed when the browser
 * shuts down. A request carries the client's name, which is paired with a callback that later
 * notifies the waiting client. The job is scheduled with the scripting type resolver. Failures at
 * either stage are logged as warnings and swallowed.
 */
using System;

using Microsoft.Extensions.Logging;

using calnera.browser.jobs;
using calnera.scripting.ipc.preferences;
using calnera.scripting.ipc.start.callvision4d.fromreflection;
using calnera.scripting.ipc.jobs;
using calnera.ImageAbstraction;

namespace calnera.scripting.ipc.start.externalclient
{
    /// <summary>
    /// Finding and starting external python scripts (controlling by this application)
    /// </summary>
    internal static class AllowExternalPythonConnections
    {
        #region LogClass

        private static readonly ILogger Log = LogManager.GetLogger(typeof(AllowExternalPythonConnections));


        #endregion


        /// <summary>
        /// React to external starup
        /// </summary>
        public static void StartIfEnabled()
        {
            // The preference check and both starts run inside BrowserUI.RunAsync, so the
            // preference is read when that work runs.
            BrowserUI.RunAsync( () =>
            {
                if (!IPCPreferences.AllowExternalConnections)
                    return;

                string preFix = "VISION4D_IPC_SERVER";
                // The suffixed name is tried first; each Start call catches its own failure, so
                // the bare prefix is still tried if this one fails.
                Start(preFix + "4.6.0.33436");

                // we need to keep the old name usage here to support
                // older versions of the vision4d python module linked against libCalnera.DLL
                Start(preFix);
            });
        }


        /// <summary>
        /// Start a listener 
        /// </summary>
        /// <param name="windowClassName"></param>
        private static void Start(string windowClassName)
        {
            ReceiveConnectionRequestsFromPythonClient receiver;

            // Construction throws on a blank name, an already registered class name or a failed
            // window creation; in that case no handler is attached and nothing is kept.
            try
            {
                receiver = new ReceiveConnectionRequestsFromPythonClient(windowClassName);
                receiver.ReceivedRequest += Receiver_ReceivedRequest;

                Log.DebugFormat("Started support for external Python clients '{0}'", windowClassName);
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to start support for external Python clients", ex);
                Log.WarnFormat("Support for external Python clients could not be started for {0}.", windowClassName);
                return;
            }

            // The lambda captures the receiver, keeping it and its window-procedure delegate
            // referenced until shutdown, when the window is destroyed and the class unregistered.
            Browser.Shutdown += (object sender, EventArgs e) =>
            {
                try
                {
                    receiver.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Warn("Shutdown problem", ex);
                }
            };
            GC.KeepAlive(receiver);
        }


        /// <summary>
        /// React on external client signal to scan for a scripts to run.
        /// </summary>
        /// <param name="nameOfPythonClient"></param>
        private static void Receiver_ReceivedRequest(string nameOfPythonClient)
        {
            // Raised from the listener's window procedure, so any failure here is caught and
            // logged rather than escaping into message dispatch.
            try
            {
                ScriptingTypeCallResolver scriptingResolver = DiscoverTypesToRun.ResolverOrNull();
                if (scriptingResolver == null)
                {
                    Log.Warn("Cannot start external python script due to problems in scripting infrastructure");
                    return;
                }

                // Handed to the job so it can later reach the waiting client and pass it the
                // transport type and connection string.
                NotifyExternalWaitingClientHandler alerter2waitingClient = NotifyWaitingPythonClient.SendTo;
                IPCStartInfo info = new IPCStartInfo(nameOfPythonClient, alerter2waitingClient);

                jobs.RunIPCScriptJob job = new jobs.RunIPCScriptJob(scriptingResolver, info, null);
                Browser.JobManager.schedule(job);
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to start job for external script", ex);
                return;
            }
        }
    }
}
