using System;

using System.Threading.Tasks;

using TeltaTec.Scripting;
using TeltaTec.Scripting.Debugging;
using TeltaTec.Scripting.PythonEnvironment;

using calnera.ImageAbstraction;

using System.Threading;

namespace calnera.browser
{
    /// <summary>
    /// Outcome of a synchronous script run.
    /// </summary>
    public class ScriptRunResult
    {
        public enum RunResult
        {
            Success,
            Failed,
            Cancelled
        }
        public ScriptRunResult(RunResult result, string message)
        {
            this.Result = result;
            this.Message = message;
        }
        /// <summary>
        /// Only this overload sets ProcessExitCode. The other leaves it null, which means no
        /// process exit code is known.
        /// </summary>
        public ScriptRunResult(RunResult result, string message, int processExitCode)
        {
            this.Result = result;
            this.Message = message;
            this.ProcessExitCode = processExitCode;
        }

        public RunResult Result { get; }

        // text message related to result content for user feedback
        public string Message { get; }

        public int? ProcessExitCode { get; }
    }

    /// <summary>
    /// Fallback used when no engine is installed. Every call answers "not available" instead of
    /// throwing, except debugScript, which returns a faulted task.
    /// </summary>
    public sealed class NullScriptingSupport : IScriptingSupport
    {
        private class NullRunner : ScriptRunner
        {
            private readonly NullScriptingSupport parent;  // just in case

            public NullRunner(NullScriptingSupport parent) { this.parent = parent; }

            /// <summary>
            /// A token that is never cancelled, since nothing can be running.
            /// </summary>
            override public CancellationToken Token => CancellationToken.None;

            override public void cancelScript() { return; }
            override public bool isScriptRunning() => false;
            /// <summary>
            /// False tells callers that no script was started.
            /// </summary>
            override public bool runScript(string script, ScriptStartedFrom startedFrom) => false;
            override public bool runScriptFile(string fileName, ScriptStartedFrom startedFrom) => false;

            override public ScriptRunResult runScriptFile(string fileName, ScriptingTypeScope scope, IProgressMonitor monitor, ScriptStartedFrom startedFrom, string logToEditorForThisFilename = null, Action<string> receivedOnStdOut = null, Action<string> receivedOnStdErr = null, object scriptContextForRun = null)
            {
                // The message goes to the stderr callback too, so callers that only watch the
                // stream still see the failure.
                receivedOnStdErr?.Invoke("Scripting engine not found");

                return new ScriptRunResult(ScriptRunResult.RunResult.Failed, "Script engine not found");
            }

            public override Task debugScript(string fileName, ScriptingTypeScope scope, ScriptStartedFrom startedFrom, Action<IDebugSession> sessionStarted)
            {
                // Returns a faulted task rather than throwing synchronously, so the error shows
                // only when the task is awaited. sessionStarted is never called.
                return Task.FromException(new InvalidOperationException("Scripting engine not found"));
            }

            override public object GetScriptCurrentContext() { return null; }

            public override void TestEnvironment(IPythonEnvironment testThis,
                                                 bool showProgressDialog,
                                                 PythonEnvironmentTestCompletedHandler completed)
            {
                // The callback runs synchronously on the caller's thread, with canStartPython
                // false.
                if (completed != null)
                {
                    completed(new PythonEnvironmentTestCompletedArgs(testThis,
                                                                     false,
                                                                     "No scripting active",
                                                                     "",
                                                                     false));
                }
            }

            public override PythonEnvironmentTestCompletedArgs TestEnvironment(IPythonEnvironment testThis, IProgressMonitor monitor)
            {
                // The monitor must be non-null here. It is marked done at once so that any
                // progress display ends.
                monitor.Done();
                return new PythonEnvironmentTestCompletedArgs(testThis,
                                                                 false,
                                                                 "No scripting active",
                                                                 "",
                                                                 false);
            }

            public override void InstallPythonPackage(IPythonEnvironment installHere,
                                                      bool showProgressDialog,
                                                      PythonPackageChangeCompletedHandler completed)
            {
                if (completed != null)
                {
                    completed(new PythonPackageChangeCompletedArgs(installHere,
                                                                    false,
                                                                    "No scripting active",
                                                                    ""));
                }
            }

            public override void UninstallPythonPackage(IPythonEnvironment uninstallHere,
                                            bool showProgressDialog,
                                            PythonPackageChangeCompletedHandler completed)
            {
                if (completed != null)
                {
                    completed(new PythonPackageChangeCompletedArgs(uninstallHere,
                                                                    false,
                                                                    "No scripting active",
                                                                    ""));
                }
            }
        }

        private class NullEnvironment : IPythonEnvironment
        {
            /// <summary>
            /// Explicit interface members, so these are reachable only through IPythonEnvironment.
            /// Empty paths stand for "no interpreter".
            /// </summary>
            PythonEnvironmentType IPythonEnvironment.Type => PythonEnvironmentType.BuiltIn;
            string IPythonEnvironment.PathLabel => string.Empty;
            string IPythonEnvironment.Path => string.Empty;
            public bool Isolated { get; set; }
        }

        private class NullFactory : IPythonScriptItemFactory
        {
            public PythonScriptItem[] GetModuleConstants(string moduleName)
            {
                return Nothing;
            }

            public PythonScriptItem[] GetModuleExceptions(string moduleName)
            {
                return Nothing;
            }

            public PythonScriptItem[] GetModuleMethods(string moduleName)
            {
                return Nothing;
            }

            public PythonScriptItem[] GetModules()
            {
                return Nothing;
            }

            public PythonScriptItem[] GetModuleTypes(string moduleName)
            {
                return Nothing;
            }

            public PythonScriptItem[] GetTypeConstants(string moduleName, string typeName)
            {
                return Nothing;
            }

            public PythonScriptItem GetTypeConstructor(string moduleName, string typeName)
            {
                return null;
            }

            public PythonScriptItem[] GetTypeMembers(string moduleName, string typeName)
            {
                return Nothing;
            }

            public PythonScriptItem[] GetTypeMethods(string moduleName, string typeName)
            {
                return Nothing;
            }

            /// <summary>
            /// One shared empty array per factory, so the lookups return empty rather than null.
            /// </summary>
            private readonly PythonScriptItem[] Nothing = new PythonScriptItem[0];

        }

        /// <summary>
        /// Always false, so callers can hide scripting features up front.
        /// </summary>
        public bool IsScriptingEnabled { get { return false; } }

        public IPythonEnvironment PythonEnvironment { get; set; }

        /// <summary>
        /// Null here, so callers must check before creating environments.
        /// </summary>
        public IPythonEnvironmentFactory PythonEnvironmentFactory { get { return null; } }

        public ScriptRunner ScriptRunner { get; }

        /// <summary>
        /// Always null, since registrations are ignored.
        /// </summary>
        public InteractiveScriptingSupport GetInteractiveScriptingSupport(StartType startType)
        {
            return null;
        }

        public void RegisterInteractiveScriptingSupport(StartType startType, InteractiveScriptingSupport editor) { }
        public void UnregisterInteractiveScriptingSupport(InteractiveScriptingSupport editor) { }

        /// <summary>
        /// Returns a fresh factory each call. It gives empty arrays, unlike
        /// NullIPythonScriptItemFactory, which gives null.
        /// </summary>
        public IPythonScriptItemFactory CreateScriptItemFactory(ScriptingTypeScope? apiScope)
        {
            return new NullFactory();
        }

        /// <summary>
        /// Stored but never used by this class.
        /// </summary>
        public ScriptFileLogLevel FileLogLevelForScripts
        {
            get; set;
        }

        public string FileLogPathForScripts
        {
            get
            {
                return string.Empty;
            }
        }

        public void GenerateCode(string targetFolder, bool freeze)
        {
            // we're a NullObject
        }

        public NullScriptingSupport()
        {
            // Built in the constructor so ScriptRunner is never null for this fallback.
            this.ScriptRunner = new NullRunner(this);
            this.PythonEnvironment = new NullEnvironment();
        }

        public void startService()
        {
            // no need to do anything
        }

        public void stopService()
        {
            // no need to do anything
        }
    }

    public class PythonScriptItem
    {
        public string Name { get; set; }
        public PythonScriptItemType ItemType { get; set; }
        public string Description { get; set; }
        public string Syntax { get; set; }

        public string Deprecated { get; set; }
        /// <summary>
        /// Any non-empty message marks the item deprecated. Both null and empty count as not
        /// deprecated.
        /// </summary>
        public bool IsDeprecated
        {
            get
            {
                return !string.IsNullOrEmpty(this.Deprecated);
            }
        }

        /// <summary>
        /// The type of the return value. For method calls with no return value this is the default
        /// Python None type.
        /// </summary>
        public PythonReturnValue ReturnValue { get; set; }

        /// <summary>
        /// Display text for ItemType. Values outside the listed cases, including Unknown, show as
        /// "Unknown".
        /// </summary>
        public string ItemTypeName
        {
            get
            {
                switch (ItemType)
                {
                    case PythonScriptItemType.Module:
                        return "Module";
                    case PythonScriptItemType.Type:
                        return "Type";
                    case PythonScriptItemType.Exception:
                        return "Exception";
                    case PythonScriptItemType.Constructor:
                        return "Constructor";
                    case PythonScriptItemType.IntegerConstant:
                        return "Integer Constant";
                    case PythonScriptItemType.StringConstant:
                        return "String Constant";
                    case PythonScriptItemType.Member:
                        return "Member";
                    case PythonScriptItemType.Method:
                        return "Method";
                    default:
                        return "Unknown";
                }
            }
        }

        /// <summary>
        /// Defaults to a shared empty array so readers can iterate without a null check. That array
        /// must not be modified.
        /// </summary>
        public PythonParameter[] Parameter { get; set; } = PythonParameter.Empty;

        public sealed class PythonParameter
        {
            public string Name { get; set; }
            public string Description { get; set; } = string.Empty;
            public string PythonType { get; set; } = string.Empty;
            public bool PythonTypeIsFromAutoDetect { get; set; }
            /// <summary>
            /// Shared by every item that has no parameters.
            /// </summary>
            public static readonly PythonParameter[] Empty = new PythonParameter[0];
        }

        public sealed class PythonReturnValue
        {
            public bool PythonTypeIsFromAutoDetect { get; set; }
            public string Description { get; set; } = string.Empty;
            public string PythonType { get; set; } = string.Empty;
        }
    }

    /// <summary>
    /// Unknown is the first member and so the default value of an unset ItemType.
    /// </summary>
    public enum PythonScriptItemType
    {
        Unknown,
        Module,
        Type,
        Exception,
        Constructor,
        IntegerConstant,
        StringConstant,
        Member,
        Method
    }

    /// <summary>
    /// Lookups for the scripting API browser. GetTypeConstructor returns a single item and may
    /// return null.
    /// </summary>
    public interface IPythonScriptItemFactory
    {
        PythonScriptItem[] GetModules();
        PythonScriptItem[] GetModuleTypes(string moduleName);
        PythonScriptItem[] GetModuleMethods(string moduleName);
        PythonScriptItem[] GetModuleConstants(string moduleName);
        PythonScriptItem[] GetModuleExceptions(string moduleName);
        PythonScriptItem[] GetTypeConstants(string moduleName, string typeName);
        PythonScriptItem GetTypeConstructor(string moduleName, string typeName);
        PythonScriptItem[] GetTypeMembers(string moduleName, string typeName);
        PythonScriptItem[] GetTypeMethods(string moduleName, string typeName);
    }

    /// <summary>
    /// Every lookup returns null, not an empty array, so callers must null-check.
    /// NullScriptingSupport's own factory returns empty arrays instead.
    /// </summary>
    public class NullIPythonScriptItemFactory : IPythonScriptItemFactory
    {
        public PythonScriptItem[] GetModuleConstants(string moduleName)
        {
            return null;
        }

        public PythonScriptItem[] GetModuleExceptions(string moduleName)
        {
            return null;
        }

        public PythonScriptItem[] GetModuleMethods(string moduleName)
        {
            return null;
        }

        public PythonScriptItem[] GetModules()
        {
            return null;
        }

        public PythonScriptItem[] GetModuleTypes(string moduleName)
        {
            return null;
        }

        public PythonScriptItem[] GetTypeConstants(string moduleName, string typeName)
        {
            return null;
        }

        public PythonScriptItem GetTypeConstructor(string moduleName, string typeName)
        {
            return null;
        }

        public PythonScriptItem[] GetTypeMembers(string moduleName, string typeName)
        {
            return null;
        }

        public PythonScriptItem[] GetTypeMethods(string moduleName, string typeName)
        {
            return null;
        }
    }

    /// <summary>
    /// Data passed as arguments when environment testing is completed.
    /// </summary>
    public class PythonEnvironmentTestCompletedArgs : EventArgs
    {
        public PythonEnvironmentTestCompletedArgs(IPythonEnvironment subject,
                                                  bool overallSuccess,
                                                  string summary,
                                                  string details, bool canStartPython = false)
        {
            this.Subject = subject;
            this.OverallSuccess = overallSuccess;
            this.Summary = summary;
            this.Details = details;
            this.CanStartPython = canStartPython;
        }

        /// <summary>
        /// The environment definition being tested
        /// </summary>
        public IPythonEnvironment Subject { get; }

        /// <summary>
        /// Whether the testing on the environment was successful
        /// </summary>
        public bool OverallSuccess { get; }

        /// <summary>
        /// A summary of the test results
        /// </summary>
        public string Summary { get; }

        /// <summary>
        /// Details that can be e.g. shown to the user when opted in.
        /// </summary>
        public string Details { get; }

        /// <summary>
        /// Separate from OverallSuccess, so a test can fail overall while Python still starts.
        /// </summary>
        public bool CanStartPython { get; }
    }

    public delegate void PythonEnvironmentTestCompletedHandler(PythonEnvironmentTestCompletedArgs args);

    public class PythonPackageChangeCompletedArgs : EventArgs
    {
        public PythonPackageChangeCompletedArgs(IPythonEnvironment subject,
                                                bool overallSuccess,
                                                string summary,
                                                string details)
        {
            this.Subject = subject;
            this.OverallSuccess = overallSuccess;
            this.Summary = summary;
            this.Details = details;
        }

        /// <summary>
        /// The environment that we're trying to modify
        /// </summary>
        public IPythonEnvironment Subject { get; }

        /// <summary>
        /// Whether the modification operation was successful
        /// </summary>
        public bool OverallSuccess { get; }

        /// <summary>
        /// A summary of the operation results
        /// </summary>
        public string Summary { get; }

        /// <summary>
        /// Details that can be e.g. shown to the user when opted in.
        /// </summary>
        public string Details { get; }
    }

    public delegate void PythonPackageChangeCompletedHandler(PythonPackageChangeCompletedArgs args);

    /// <summary>
    /// Opaquely handles the scripting support for the GUI applications.
    /// 
    /// To provide scripting support for a Scripting GUI's start this way:
    /// Init the ScriptingSupport singleton with a appropriate instance at the earliest point in time. 
    /// ScriptingSupport.Init(new ScriptingSupport());
    /// 
    /// Issue the actual start up when the application's main window becomes visible. Issue the shut down at the end of processing the main window.
    ///  ScriptingSupport.StartInstance();
    ///  ScriptingSupport.StopInstance();
    /// 
    /// To support scripting for a given Window:
    /// 
    /// Every Window type that wants to provide interactive scripting support has to be registered.
    /// Register with the handler when the window is available.
    /// When the window is closed unregistere that handler again.
    /// 
    /// To run a script uses ScriptingSupport.ScriptRunner.
    /// ScriptingSupport.ScriptRunner.runScript() etc.
    /// </summary>
    /// 
    public interface InteractiveScriptingSupport
    {
        /// <summary>
        /// Called before a script runs. The returned sink receives its output and the final result.
        /// </summary>
        IRunningScriptOutput PrepareScriptStart(string fileName, StartType startType);
    }

    public interface IRunningScriptOutput
    {
        void AddStdErrText(string text);
        void AddStdOutText(string text);
        void ScriptStopped(ScriptRunResult result);
        /// <summary>
        /// May be used to attach a debug session to the run. Null-checking it is up to callers.
        /// </summary>
        Action<IDebugSession> DebugThisOperationRun { get; }
    }

    public delegate void ScriptFinishedEventHandler(EventArgs e);
    public delegate void ScriptStartedEventHandler(EventArgs e);

    public enum StartType
    {
        FullAPIScript,
        OperationAPIScript
    }

    /// <summary>
    /// Listed from least to most logging.
    /// </summary>
    public enum ScriptFileLogLevel
    {
        None,
        /// <summary>
        /// Logs stderr only for runs that are not interactive. StdErrOnly logs stderr for every
        /// run.
        /// </summary>
        StdErrOnlyForNonInteractiveScripts,
        StdErrOnly,
        StdOutAndStdErr
    }

    public abstract class ScriptRunner
    {
        public abstract bool isScriptRunning();
        /// <summary>
        /// True means a run was started, not that it succeeded.
        /// </summary>
        public abstract bool runScript(string script, ScriptStartedFrom startedFrom);

        public abstract bool runScriptFile(string fileName, ScriptStartedFrom startedFrom);

        /// <summary>
        /// Scripting to run a script and wait for completion.
        /// </summary>
        /// <param name="startedFrom">Passed on to ScriptStarted event</param>
        /// <param name="scriptContextForRun">Parameter that is passed directly to the python execution context.
        /// Can be acquired with <see cref="GetScriptCurrentContext"/> on another thread and allows to directly execute code in that scripting context.</param>
        /// <returns>Run result and error message</returns>
        public abstract ScriptRunResult runScriptFile(
                                    string fileName,
                                    ScriptingTypeScope scope,
                                    IProgressMonitor monitor,
                                    ScriptStartedFrom startedFrom,
                                    string logToEditorForThisFilename = null,
                                    Action<string> receivedOnStdOut = null,
                                    Action<string> receivedOnStdErr = null,
                                    object scriptContextForRun = null);


        /// <summary>
        /// Scripting to run a script and initiate a debug session.
        /// </summary>
        /// <param name="startedFrom">Passed on to ScriptStarted event</param>
        public abstract Task debugScript(string fileName,
                                                ScriptingTypeScope scope,
                                                ScriptStartedFrom startedFrom,
                                                Action<IDebugSession> sessionStarted);

        public abstract void cancelScript();

        /// <summary>
        /// Observed by running scripts so that cancelScript can stop them.
        /// </summary>
        public abstract CancellationToken Token { get; }

        /// <summary>
        /// Allows external access to where the Python code is currently running. The use-case for this function is typically to get a token that can be passed to <see cref="runScriptFile(string, ScriptingTypeScope, IProgressMonitor, ScriptStartedFrom, string, Action{string}, Action{string}, object)"/> when running a script file while another script is being run.
        /// </summary>
        public abstract object GetScriptCurrentContext();

        public abstract void TestEnvironment(IPythonEnvironment testThis,
                                                    bool showProgressDialog,
                                                    PythonEnvironmentTestCompletedHandler completed);

        /// <summary>
        /// The synchronous counterpart of the callback overload above. It returns the same result
        /// type that the callback would receive.
        /// </summary>
        public abstract PythonEnvironmentTestCompletedArgs TestEnvironment(IPythonEnvironment testThis, IProgressMonitor monitor);

        public abstract void InstallPythonPackage(IPythonEnvironment installHere,
                                                  bool showProgressDialog,
                                                  PythonPackageChangeCompletedHandler completed);

        /// <summary>
        /// Request to remove the application's python package from the given environment. This is intended to do a minimal uninstall until a
        /// future version of this application next comes along and installs the new one.
        /// </summary>
        /// <param name="uninstallHere">Remove from here</param>
        /// <param name="showProgressDialog">Show progress dialog</param>
        /// <param name="completed">Invoke on completion</param>
        public abstract void UninstallPythonPackage(IPythonEnvironment uninstallHere,
                                         bool showProgressDialog,
                                         PythonPackageChangeCompletedHandler completed);

        /// <summary>
        /// A scripting engine has started.
        /// </summary>
        public event ScriptStartedEventHandler ScriptStarted;

        /// <summary>
        /// A scripting engine has ended, e.g. process has exited.
        /// </summary>
        public event ScriptFinishedEventHandler ScriptFinished;

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        protected void OnScriptStarted(EventArgs e)
        {
            var handler = ScriptStarted;
            if (handler != null)
            {
                handler(e);
            }
        }

        protected void OnScriptFinished(EventArgs e)
        {
            var handler = ScriptFinished;
            if (handler != null)
            {
                handler(e);
            }
        }
    }

    public enum ScriptStartedFrom
    {
        CommandLine,
        RunScriptMenu,
        ScriptEditor,
        AnalysisOperation,
    }

    /// <summary>
    /// Lifecycle: Init, then startService, then stopService, all driven through the static
    /// ScriptingSupport.
    /// </summary>
    public interface IScriptingSupport
    {
        void startService();

        void stopService();

        bool IsScriptingEnabled { get; }
        TeltaTec.Scripting.PythonEnvironment.IPythonEnvironment PythonEnvironment { get; set; }

        TeltaTec.Scripting.PythonEnvironment.IPythonEnvironmentFactory PythonEnvironmentFactory { get; }
        ScriptFileLogLevel FileLogLevelForScripts { get; set; }
        string FileLogPathForScripts { get; }
        ScriptRunner ScriptRunner { get; }
        InteractiveScriptingSupport GetInteractiveScriptingSupport(StartType startType);
        void RegisterInteractiveScriptingSupport(StartType startType, InteractiveScriptingSupport editor);
        void UnregisterInteractiveScriptingSupport(InteractiveScriptingSupport editor);
        /// <summary>
        /// A null scope is allowed, and its meaning is left to the implementation.
        /// </summary>
        IPythonScriptItemFactory CreateScriptItemFactory(ScriptingTypeScope? apiScope);
        void GenerateCode(string targetFolder, bool freeze);
    }
}
