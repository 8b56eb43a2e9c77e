/*
 * Defines an asynchronous script debug session together with the immutable data it reports. Events
 * announce launch, success, stops, resumes and closing. Callers drive the debuggee with pause,
 * step and continue tasks, send breakpoints per file, and pull snapshots of threads, stack frames
 * and local variables or evaluate expressions. LaunchingEventArgs is the one mutable payload,
 * letting a handler supply initial breakpoints.
 */
using System;
using System.Threading.Tasks;

namespace TeltaTec.Scripting.Debugging
{
    public interface IDebugSession
    {
        // Events
        event EventHandler<LaunchingEventArgs> Launching;
        event EventHandler LaunchSucceeded;
        event EventHandler<DebuggeeStoppedEventArgs> DebuggeeStopped;
        event EventHandler<DebuggeeContinuedEventArgs> DebuggeeContinued;
        event EventHandler SessionClosed;

        // Methods
        Task DebuggeePause();
        /// <summary>
        /// Stepping names a thread, for example a ThreadInfo.id obtained from QueryFullState,
        /// whereas pause and continue take no thread id.
        /// </summary>
        Task DebuggeeNext(int threadId);
        Task DebuggeeStepIn(int threadId);
        Task DebuggeeStepOut(int threadId);
        Task DebuggeeContinue();

        /// <summary>
        /// Each call carries breakpoints for a single file path.
        /// </summary>
        Task SetBreakpoints(BreakpointsForFile newBreakpoints);
        Task<FullState> QueryFullState();
        /// <summary>
        /// A null frameId evaluates without naming a stack frame; the answer is an EvaluationResult
        /// holding either an error message or a value with its type.
        /// </summary>
        Task<EvaluationResult> Evaluate(string expression, int? frameId);

        void StopSession();
    }

    public class LaunchingEventArgs : EventArgs
    {
        /// <summary>
        /// Has a public setter, so a handler can assign the breakpoints; it stays null until one
        /// does.
        /// </summary>
        public BreakpointsForFile[] InitialBreakpoints { get; set; }
    }

    public class DebuggeeStoppedEventArgs : EventArgs
    {
        /// <summary>
        /// Constant a handler can compare Reason against; the constructor accepts any string, so
        /// other reasons are possible.
        /// </summary>
        public const string ReasonBreakpoint = "breakpoint";

        public string Reason { get; }
        public bool AllThreadsStopped { get; }

        public DebuggeeStoppedEventArgs(string reason, bool allThreadsStopped)
        {
            this.Reason = reason;
            this.AllThreadsStopped = allThreadsStopped;
        }
    }

    public class DebuggeeContinuedEventArgs : EventArgs
    {
        public DebuggeeContinuedEventArgs(int thread, bool allThreadsContinued)
        {
            Thread              = thread;
            AllThreadsContinued = allThreadsContinued;
        }

        public int Thread { get; }
        public bool AllThreadsContinued { get; }
    }

    public class BreakpointsForFile
    {
        public string FilePath { get; }
        public int[] Lines { get; }

        /// <summary>
        /// Lines are zero-based indices. Through params, passing only a path yields an empty Lines
        /// array, while an explicit null array throws ArgumentNullException; FilePath is stored
        /// unchecked.
        /// </summary>
        public BreakpointsForFile(string file, params int[] lineIndicesZeroBased)
        {
            this.FilePath = file;
            this.Lines    = lineIndicesZeroBased ?? throw new System.ArgumentNullException();
        }
    }

    public class FullState
    {
        public ThreadInfo[] Threads { get; }

        public FullState(ThreadInfo[] threads)
        {
            this.Threads = threads;
        }
    }

    public class ThreadInfo
    {
        public int id { get; }
        public string name { get; }
        public StackFrameInfo[] stackframes { get; }
        public VariableInfo[] LocalVariables { get; }

        public ThreadInfo(int id, string name, StackFrameInfo[] stackframes, VariableInfo[] localVariables)
        {
            this.id             = id;
            this.name           = name;
            this.stackframes    = stackframes;
            this.LocalVariables = localVariables;
        }
    }

    public class StackFrameInfo
    {
        public int id { get; } 
        public string name { get; }
        public int line { get; }
        public int column { get; }
        public string sourcePath { get; }

        public StackFrameInfo(int id, string name, int line, int column, string sourcePath)
        {
            this.id         = id;
            this.name       = name;
            this.line       = line;
            this.column     = column;
            this.sourcePath = sourcePath;
        }
    }

    public class VariableInfo
    {
        public string Name { get; }
        public string Value { get; }
        public string Type { get; }

        public VariableInfo(string name, string value, string type)
        {
            this.Name  = name;
            this.Value = value;
            this.Type  = type;
        }

    }

    /// <summary>
    /// Constructed only through ForError or ForResult: when Success is true, Value and Type hold
    /// the passed result and ErrorMsg is null; when it is false, ErrorMsg holds the message and
    /// Value and Type are null.
    /// </summary>
    public class EvaluationResult
    {
        public static EvaluationResult ForError(string errormsg)
        {
            return new EvaluationResult(false, errormsg, null, null);
        }

        public static EvaluationResult ForResult(string value, string type)
        {
            return new EvaluationResult(true, null, value, type);
        }

        private EvaluationResult(bool success, string errorMsg, string value, string type)
        {
            this.Success  = success;
            this.ErrorMsg = errorMsg;
            this.Value    = value;
            this.Type     = type;
        }
        public bool Success { get; }

        public string ErrorMsg { get; }

        public string Value { get; }

        public string Type { get; }
    }
}
