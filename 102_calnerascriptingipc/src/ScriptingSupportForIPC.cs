/*
 * Implements the scripting support service that runs Python scripts in a separate process over
 * IPC. The outer class keeps the active Python environment, which is loaded lazily from
 * preferences and saved back when replaced. It also holds at most one interactive editor per
 * StartType. Its nested IPCScriptRunner builds an IPCStartInfo for each run, wires editor and
 * log-file output to it, and resolves the API types for the scope. It then either schedules a
 * RunIPCScriptJob on the browser job manager or runs synchronously through IPCScriptStarter. The
 * runner tracks the last scheduled interactive job so it can report and cancel it, and stopService
 * disposes it.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.preferences;
using calnera.ImageAbstraction;
using calnera.scripting.ipc.jobs;
using calnera.scripting.ipc.logging;
using calnera.scripting.ipc.preferences;
using calnera.scripting.ipc.pythonenvironment;
using calnera.scripting.ipc.start;
using calnera.scripting.ipc.start.callvision4d;
using calnera.scripting.ipc.start.callvision4d.fromreflection;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using TeltaTec.Scripting;
using TeltaTec.Scripting.Debugging;
using TeltaTec.Scripting.PythonEnvironment;
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace calnera.scripting.ipc
{
    public class ScriptingSupportForIPC : IScriptingSupport
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ScriptingSupportForIPC));

        /// <summary>
        /// Cached active environment, null until IPCPythonEnvironment is first read.
        /// </summary>
        IIPCEnvironment? _pythonEnvironmentForIPC;

        /// <summary>
        /// Editor slots for full-API and operation-API scripts. They are set and cleared with
        /// Interlocked, so the first registration per slot wins until that same editor unregisters.
        /// </summary>
        InteractiveScriptingSupport? _interactorForFullAPI;
        InteractiveScriptingSupport? _interactorForOperationAPI;

        /// <summary>
        /// Logs the error and returns null instead of throwing when construction fails.
        /// </summary>
        public static ScriptingSupportForIPC? Create()
        {
            try
            {
                var result = new ScriptingSupportForIPC();
                return result;
            }
            catch (Exception ex) 
            {
                Log.Error("Failed to initialize scripting", ex);
                return null;
            }
        }

        public IPythonEnvironmentFactory PythonEnvironmentFactory { get; } = new PythonEnvironmentFactoryImpl();

        /// <summary>
        /// The runner gets a back-reference so it can read this object's environment and registered
        /// editors on every start.
        /// </summary>
        private ScriptingSupportForIPC()
        {
            ScriptRunner= new IPCScriptRunner(this);
        }

        /// <summary>
        /// Only the two StartType values that have slots are accepted, and any other value throws
        /// ArgumentException. The result is null when nothing is registered for that type.
        /// </summary>
        public InteractiveScriptingSupport? GetInteractiveScriptingSupport(StartType startType)
        {
            switch (startType)
            {
                case StartType.FullAPIScript:
                    return _interactorForFullAPI;
                case StartType.OperationAPIScript:
                    return _interactorForOperationAPI;
                default:
                    throw new System.ArgumentException();
            }
        }

        public void RegisterInteractiveScriptingSupport(StartType startType, InteractiveScriptingSupport editor)
        {
            if (editor is null)
                throw new System.ArgumentNullException();
            switch(startType)
            {
                case StartType.FullAPIScript:
                    // CompareExchange stores editor only if the slot is empty. A second
                    // registration leaves the first editor in place and only logs a warning.
                    if (Interlocked.CompareExchange(ref _interactorForFullAPI, editor, null) is not null)
                        Log.WarnFormat("RegisterInteractiveScriptingSupport - already one registered for {0}", startType);
                    break;
                case StartType.OperationAPIScript:
                    if (Interlocked.CompareExchange(ref _interactorForOperationAPI, editor, null) is not null)
                        Log.WarnFormat("RegisterInteractiveScriptingSupport - already one registered for {0}", startType);
                    break;
                default:
                    throw new System.ArgumentException();
            }
        }

        public void UnregisterInteractiveScriptingSupport(InteractiveScriptingSupport editor)
        {
            if (editor is null)
                throw new System.ArgumentNullException();
            // Both slots are checked because the same editor may be registered for both types.
            // Each slot is cleared only if it still holds this exact editor, and a warning is
            // logged when neither did.
            bool removedAnyway = false;
            if (editor == Interlocked.CompareExchange(ref _interactorForFullAPI, null, editor))
                removedAnyway = true;
            if (editor == Interlocked.CompareExchange(ref _interactorForOperationAPI, null, editor))
                removedAnyway = true;
            if(!removedAnyway)
                Log.WarnFormat("UnregisterInteractiveScriptingSupport - nothing to unregister for {0}", editor);
        }

        public ScriptRunner ScriptRunner { get; private set; }
            
        /// <summary>
        /// The first get loads the environment from preferences. The setter saves the new
        /// environment as active in preferences before caching it, so the cache and the preferences
        /// agree.
        /// </summary>
        IIPCEnvironment IPCPythonEnvironment
        {
            get
            {
                if (_pythonEnvironmentForIPC == null)
                    _pythonEnvironmentForIPC = PythonEnvironmentFactoryImpl.LoadFromPreferences();
                return _pythonEnvironmentForIPC;
            }
            set
            {
                (value).SaveAsActiveToPreferences();
                _pythonEnvironmentForIPC = value;
            }
        }

        /// <summary>
        /// Only IIPCEnvironment instances are accepted. Any other environment throws
        /// ArgumentException and leaves the current one unchanged.
        /// </summary>
        public IPythonEnvironment PythonEnvironment
        {
            get => IPCPythonEnvironment;
            set
            {
                if (value is IIPCEnvironment env)
                    IPCPythonEnvironment = env;
                else
                    throw new ArgumentException($"{value} is not a supported environment");
            }
        }

        internal class IPCScriptRunner : ScriptRunner, IDisposable
        {
            /// <summary>
            /// When this environment variable is set, to any value, the whole process exits after
            /// each interactive job finishes (see NewJob_JobFinished).
            /// </summary>
            const string EXIT_ON_SCRIPTEND = "VISION4D_EXIT_ON_SCRIPT_END";

            private readonly ScriptingSupportForIPC parent;

            readonly bool killVision4dAtTheEnd;
            private bool isDisposed = false;

            /// <summary>
            /// Most recently scheduled interactive job. When a job finishes, this field is cleared
            /// only if no newer job has replaced it.
            /// </summary>
            private Job? lastInteractiveJob = null;

            public IPCScriptRunner(ScriptingSupportForIPC parent)
            {
                this.parent = parent;

                // Read once at construction, so later changes to the variable have no effect on
                // this runner.
                killVision4dAtTheEnd = Environment.GetEnvironmentVariable(EXIT_ON_SCRIPTEND) != null;
            }

            public override CancellationToken Token
            {
                get
                {
                    // The token comes from TrackScriptContext. CancellationToken.None is treated
                    // as no running script: that case is logged with the stack trace, and the
                    // token is still returned.
                    var result = TrackScriptContext.TokenToDetectStopOfScript;
                    if (result == CancellationToken.None)
                    {
                        Log.WarnFormat("Token to monitor for script stops - no script is running {0}", Environment.StackTrace);
                    }
                    return result;
                }
            }

            public override void cancelScript()
            {
                // Reads the field once, so a finish that clears it concurrently cannot null the
                // reference between the check and the cancel call.
                var job = lastInteractiveJob;
                if (job is not null)
                {
                    Browser.JobManager.cancelJob(job);
                }
            }

            public void Dispose()
            {
                // Once the flag is set, every run and debug method refuses to start. The current
                // interactive job is then cancelled.
                isDisposed = true;
                cancelScript();
            }

            public override bool isScriptRunning()
            {
                if (lastInteractiveJob != null)
                {
                    // IPC scripts are running in another process and not connected to us in any way...
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Writes the script text to a new temp file and runs it as a full-API interactive job,
            /// with the temp directory as the start info's directory and the temp path handed to
            /// the job. Returns true once the job is scheduled, not when the script ends.
            /// </summary>
            public override bool runScript(string scriptContent, ScriptStartedFrom startedFrom)
            {
                if (isDisposed)
                {
                    Log.Warn("Disposed, cannot start script");
                    return false;
                }
                IRunningScriptOutput? feedlivescript = null;
                // Any exception during setup, including a missing type resolver, is logged and
                // reported to the editor if one was prepared. It then turns into a false result.
                try
                {
                    string tmpFile = Path.GetTempFileName();
                    File.WriteAllText(tmpFile, scriptContent);
                    var startThis = new IPCStartInfo(parent.IPCPythonEnvironment, Path.GetTempPath(), tmpFile, IPCPreferences.AdvancedExtendPythonPath);
                    // Output is subscribed before types are resolved. If resolution throws, the
                    // editor that was already prepared for this run can still be told that the
                    // start failed.
                    SubscribeToScriptOutput(startThis, StartType.FullAPIScript, startedFrom, tmpFile, out feedlivescript);
                    var resolvedTypes = DiscoverTypesToRun.ResolverOrThrowWhenMissing(ScriptingTypeScope.FullAPI);
                    GenerateCodeLocallyForDevelopers();
                    StartInteractiveJob(resolvedTypes, startThis, tmpFile);
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Warn("Couldn't start script", ex);
                    NotifyScriptStartFailed(feedlivescript);
                    return false;

                }
            }

            /// <summary>
            /// Same flow as runScript, but for an existing file. The path is split into directory
            /// and file name, and no temp file is passed to the job.
            /// </summary>
            public override bool runScriptFile(string fileName, ScriptStartedFrom startedFrom)
            {
                if (isDisposed)
                {
                    Log.Warn("Disposed, cannot start script");
                    return false;
                }
                IRunningScriptOutput? feedlivescript = null;
                try
                {
                    var startThis = new IPCStartInfo(parent.IPCPythonEnvironment, Path.GetDirectoryName(fileName), Path.GetFileName(fileName), IPCPreferences.AdvancedExtendPythonPath);
                    SubscribeToScriptOutput(startThis, StartType.FullAPIScript, startedFrom, fileName, out feedlivescript);
                    var resolvedTypes = DiscoverTypesToRun.ResolverOrThrowWhenMissing(ScriptingTypeScope.FullAPI);
                    GenerateCodeLocallyForDevelopers();
                    StartInteractiveJob(resolvedTypes, startThis);
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Warn("Coulnd't start script", ex);
                    NotifyScriptStartFailed(feedlivescript);
                    return false;
                }
            }

            /// <summary>
            /// Synchronous variant that runs through IPCScriptStarter.Run with the caller's monitor
            /// instead of scheduling a job. lastInteractiveJob and the started/finished events are
            /// therefore left untouched.
            /// </summary>
            public override ScriptRunResult runScriptFile(string fileName, ScriptingTypeScope scope, IProgressMonitor monitor, ScriptStartedFrom startedFrom, 
                string? logToEditorForThisFilename = null,
                Action<string>? receivedOnStdOut = null,
                Action<string>? receivedOnStdErr = null, 
                object? scriptContextForRun = null)
            {
                if (isDisposed)
                {
                    Log.Warn("Disposed, cannot start script");
                    return new ScriptRunResult(ScriptRunResult.RunResult.Failed, "Could not start script");
                }
                IRunningScriptOutput? feedlivescript = null;
                try
                {
                    // When logToEditorForThisFilename is given, it replaces fileName for the
                    // directory and for editor/log registration, while fileName is still the
                    // script that runs. Example: fileName C:\tmp\x.py with D:\ops\op.py gives
                    // directory D:\ops.
                    var logToEditorFileName = fileName;
                    if(logToEditorForThisFilename != null)
                    {
                        logToEditorFileName = logToEditorForThisFilename;
                    }
                    var startThis = new IPCStartInfo(parent.IPCPythonEnvironment, Path.GetDirectoryName(logToEditorFileName), fileName, IPCPreferences.AdvancedExtendPythonPath);
                    startThis.UserScriptContext = scriptContextForRun;
                    // Editor and log output are wired only when a display name is given, and then
                    // as an operation-API script. Debugging is enabled only if the prepared editor
                    // supplies a debug callback.
                    if (logToEditorForThisFilename != null)
                    {
                        SubscribeToScriptOutput(startThis, StartType.OperationAPIScript, startedFrom, logToEditorForThisFilename, out feedlivescript);
                        if (feedlivescript != null && feedlivescript.DebugThisOperationRun != null)
                        {
                            startThis.EnableDebug(feedlivescript == null ? null : feedlivescript.DebugThisOperationRun);
                        }
                    }
                    // Caller callbacks are added as extra handlers alongside any editor or log
                    // subscribers.
                    if (receivedOnStdOut != null)
                    {
                        startThis.ReceivedOnStdOut += receivedOnStdOut;
                    }
                    if (receivedOnStdErr != null)
                    {
                        startThis.ReceivedOnStdErr += receivedOnStdErr;
                    }
                    // The scope comes from the caller here, while the interactive paths always use
                    // FullAPI.
                    var resolvedTypes = DiscoverTypesToRun.ResolverOrThrowWhenMissing(scope);
                    GenerateCodeLocallyForDevelopers();
                    return IPCScriptStarter.Run(resolvedTypes, startThis, monitor);
                }
                catch (Exception ex)
                {
                    Log.Warn("Coulnd't start script", ex);
                    NotifyScriptStartFailed(feedlivescript);
                    return new ScriptRunResult(ScriptRunResult.RunResult.Failed, "Couldn't start script");
                }
            }

            /// <summary>
            /// Returns a task that completes when the job finishes, not when it starts. If the
            /// runner is disposed or setup fails, the task is faulted instead of an exception being
            /// thrown.
            /// </summary>
            public override Task debugScript(string fileName, ScriptingTypeScope scope, ScriptStartedFrom startedFrom, Action<IDebugSession> sessionStarted)
            {
                if (isDisposed)
                {
                    return Task.FromException(new ObjectDisposedException("Disposed, cannot start script"));
                }
                IRunningScriptOutput? feedlivescript = null;
                try
                {
                    var startThis = new IPCStartInfo(parent.IPCPythonEnvironment, Path.GetDirectoryName(fileName), Path.GetFileName(fileName), IPCPreferences.AdvancedExtendPythonPath);
                    // Output is registered as a full-API script whatever scope is passed, and the
                    // scope only affects type resolution.
                    SubscribeToScriptOutput(startThis, StartType.FullAPIScript, startedFrom, fileName, out feedlivescript);
                    startThis.EnableDebug(sessionStarted);
                    var resolvedTypes = DiscoverTypesToRun.ResolverOrThrowWhenMissing(scope);
                    GenerateCodeLocallyForDevelopers();
                    var ts = new TaskCompletionSource<bool>();
                    // TrySetResult does not throw if the finished handler runs more than once.
                    StartInteractiveJob(resolvedTypes, startThis, null, () => ts.TrySetResult(true));
                    return ts.Task;
                }
                catch (Exception ex)
                {
                    Log.Warn("Coulnd't start script", ex);
                    NotifyScriptStartFailed(feedlivescript);
                    return Task.FromException(ex);
                }
            }

            public override object? GetScriptCurrentContext()
            {
                // Returns whatever user context TrackScriptContext holds for the calling thread.
                return TrackScriptContext.CurrentUserScriptContextForThread;
            }

            /// <summary>
            /// Asynchronous check that schedules a verification job, with a progress dialog if
            /// asked. Non-IPC environments are rejected at once through the callback, or silently
            /// when no callback is given.
            /// </summary>
            public override void TestEnvironment(IPythonEnvironment testThis, bool showProgressDialog, PythonEnvironmentTestCompletedHandler? completedOrNull)
            {
                if (testThis is IIPCEnvironment env)
                {
                    var job = new VerifyPythonEnvironmentJob(env, completedOrNull);
                    JobSchedulingFlags flags = showProgressDialog ? JobSchedulingFlags.ShowProgressDialog : JobSchedulingFlags.NoSchedulingFlags;
                    Browser.JobManager.schedule(job, flags);

                }
                else
                {
                    if (completedOrNull != null)
                        completedOrNull(new PythonEnvironmentTestCompletedArgs(testThis, false, "Unsupported environment", $"The environment {testThis} is not compatible with this plugin."));
                }

            }

            public override PythonEnvironmentTestCompletedArgs TestEnvironment(IPythonEnvironment testThis, IProgressMonitor monitor)
            {
                if (testThis is IIPCEnvironment env)
                {
                    PythonEnvironmentTestCompletedArgs? reportResult = null;
                    // Runs the verification job with the caller's monitor and captures its result
                    // from the completion callback.
                    JobRunner.RunSafe(
                        new VerifyPythonEnvironmentJob(env, args => { reportResult = args; }),
                        monitor);

                    // If the callback never fired, an "Indeterministic Result" failure is returned
                    // instead of null.
                    return reportResult ?? new PythonEnvironmentTestCompletedArgs(testThis, false, "Indeterministic Result", $"The environment {testThis} could not be verified.");
                }
                else
                {
                    // The monitor is marked done here because no job will consume it.
                    monitor.Done();
                    return new PythonEnvironmentTestCompletedArgs(testThis, false, "Unsupported environment", $"The environment {testThis} is not compatible with this plugin.");
                }

            }

            /// <summary>
            /// Follows the asynchronous TestEnvironment pattern. A package job is scheduled for IPC
            /// environments; otherwise failure is reported through the optional callback.
            /// </summary>
            public override void InstallPythonPackage(IPythonEnvironment installHere, bool showProgressDialog, PythonPackageChangeCompletedHandler? completedOrNull)
            {
                if (installHere is IIPCEnvironment env)
                {
                    var job = new PythonPackageInstallJob(env, completedOrNull);
                    JobSchedulingFlags flags = showProgressDialog ? JobSchedulingFlags.ShowProgressDialog : JobSchedulingFlags.NoSchedulingFlags;
                    Browser.JobManager.schedule(job, flags);

                }
                else
                {
                    if (completedOrNull != null)
                        completedOrNull(new PythonPackageChangeCompletedArgs(installHere, false, "Unsupported environment", $"The environment {installHere} is not compatible with this plugin."));
                }
            }

            /// <summary>
            /// Mirror of InstallPythonPackage, using an uninstall job.
            /// </summary>
            public override void UninstallPythonPackage(IPythonEnvironment uninstallHere, bool showProgressDialog, PythonPackageChangeCompletedHandler? completedOrNull)
            {
                if (uninstallHere is IIPCEnvironment env)
                {
                    var job = new PythonPackageUninstallJob(env, completedOrNull);
                    JobSchedulingFlags flags = showProgressDialog ? JobSchedulingFlags.ShowProgressDialog : JobSchedulingFlags.NoSchedulingFlags;
                    Browser.JobManager.schedule(job, flags);

                }
                else
                {
                    if (completedOrNull != null)
                        completedOrNull(new PythonPackageChangeCompletedArgs(uninstallHere, false, "Unsupported environment", $"The environment {uninstallHere} is not compatible with this plugin."));
                }
            }

            internal static void GenerateCodeLocallyForDevelopers()
            {
                // Developer builds only. The local Python API code is ensured before each start
                // using the default resolver, independent of the scope the run requested.
                if (DeveloperBuild.IsDeveloperBuild)
                {
                    start.GeneratePythonCode.EnsureCodeIsLocallyPresentForDevelopers(DiscoverTypesToRun.ResolverOrThrowWhenMissing(), false);
                }
            }

            void SubscribeToScriptOutput(IPCStartInfo scriptContextBeforeStart, 
                    StartType startType, ScriptStartedFrom startedFrom, string scriptFileNameForLogRegister, out IRunningScriptOutput? scriptOutput)
            {
                // Asks the editor registered for startType, if any, to prepare for this file. Null
                // means there is no editor, so output goes only to the log session.
                var feedLiveScript = parent.GetInteractiveScriptingSupport(startType)?.PrepareScriptStart(scriptFileNameForLogRegister, startType);
                if (feedLiveScript != null)
                {
                    scriptContextBeforeStart.Subscribe(feedLiveScript);
                }
                scriptOutput = feedLiveScript;
                // The log session is independent of the editor. It is null when no file logging
                // applies, and then nothing is subscribed for it.
                var logSession = LogScriptOutput.StartSession(scriptFileNameForLogRegister, startedFrom, IPCPreferences.FileLogLevelForScripts);
                if (logSession != null)
                {
                    scriptContextBeforeStart.Subscribe(logSession);
                }
            }

            /// <summary>
            /// Each notification sits in its own try, so a failing AddStdOutText still lets
            /// ScriptStopped run. Errors are only logged.
            /// </summary>
            static void NotifyScriptStartFailed(IRunningScriptOutput? scriptProgressFromEditor)
            {
                // communicate back to script editor...
                if (scriptProgressFromEditor == null)
                    return;
                try
                {
                    scriptProgressFromEditor.AddStdOutText("Could not start script.");

                }
                catch (Exception ex)
                {
                    Log.Warn("Logging error", ex);
                }
                try
                {
                    scriptProgressFromEditor.ScriptStopped(new ScriptRunResult(ScriptRunResult.RunResult.Failed, "Could not start script"));

                }
                catch (Exception ex)
                {
                    Log.Warn("Script stop error", ex);
                }
            }

            /// <summary>
            /// Order matters: handlers are attached before the job is stored and scheduled. That
            /// way a job that finishes quickly still clears lastInteractiveJob and fires
            /// onFinished.
            /// </summary>
            private void StartInteractiveJob(IScriptingCallerManager resolvedTypes, IPCStartInfo startThis, string? tmpFile = null, Action? onFinished = null)
            {
                if (startThis.ManualStart)
                {
                    Log.InfoFormat("Starting IPC script job waiting for manual connection");
                }
                else
                {
                    Log.InfoFormat("Starting IPC script job env={0} pyFile='{1}' in '{2}'", startThis.PythonEnvironmentToUse.ShortInfo, startThis.PathOfPythonFile, startThis.WorkingDirectory);
                }
                var job = new RunIPCScriptJob(resolvedTypes, startThis, tmpFile);
                // This handler removes itself when it runs, while the onFinished wrapper below
                // stays attached.
                job.JobFinished += NewJob_JobFinished;
                if (onFinished != null)
                {
                    job.JobFinished += (Job _) => 
                    {
                        onFinished();
                    };
                }
                // Replaces any earlier job reference. An earlier job keeps running, but
                // cancelScript and isScriptRunning no longer see it.
                Interlocked.Exchange(ref lastInteractiveJob, job);
                Browser.JobManager.schedule(job);
                OnScriptStarted(EventArgs.Empty);

            }

            private void NewJob_JobFinished(Job job)
            {
                // Clears the field only if it still points at this job, so a newer job started in
                // the meantime stays tracked.
                Interlocked.CompareExchange(ref lastInteractiveJob, null, job);
                job.JobFinished -= NewJob_JobFinished;
                OnScriptFinished(EventArgs.Empty);
                // Exits with code 0 after a short pause, whatever the script's result was.
                if (killVision4dAtTheEnd)
                {
                    Log.InfoFormat("Exit Vision4d process after the script ended because of {0}", EXIT_ON_SCRIPTEND);
                    Thread.Sleep(100);  // not sure we have that much time but maybe avoid shutdown issues
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Failures in the factory constructor, such as unresolvable scripting types, are logged
        /// and replaced by a null-object factory, so the result is never null.
        /// </summary>
        public IPythonScriptItemFactory CreateScriptItemFactory(ScriptingTypeScope? apiScope)
        {
            try
            {
                return new PythonScriptItemFactory(apiScope);
            }
            catch (Exception ex)
            {
                Log.Error("Could not resolve scripting types", ex);
                return new NullIPythonScriptItemFactory();
            }
        }

        /// <summary>
        /// Entry Point to generate code (for external script editors)
        /// </summary>
        public void GenerateCode(string targetFolder, bool freeze)
        {
            GeneratePythonCode.GenerateCode(targetFolder, freeze);
        }

        /// <summary>
        /// Scripting is reported as enabled unconditionally.
        /// </summary>
        public bool IsScriptingEnabled => true;

        /// <summary>
        /// Reads and writes go straight to the IPC preferences, the same value each run passes when
        /// starting its log session.
        /// </summary>
        public ScriptFileLogLevel FileLogLevelForScripts
        {
            get => IPCPreferences.FileLogLevelForScripts;
            set => IPCPreferences.FileLogLevelForScripts = value;
        }

        public string FileLogPathForScripts => LogScriptOutput.FilePathOfLogFile;

        #region IService
        public void startService()
        {
            // The script output log goes to its file while the program runs.
            ScriptLogFile.AddToLogging();
        }

        /// <summary>
        /// Disposing the runner cancels its current interactive job and blocks later runs.
        /// ScriptRunner is then null despite its non-nullable type, so any call through it after
        /// stopService fails.
        /// </summary>
        public void stopService()
        {
            (ScriptRunner as IDisposable)?.Dispose();
            ScriptRunner = null!;
        }
        #endregion
    }
}
