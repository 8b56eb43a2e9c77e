using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace calnera.browser.galratra
{
    /// <summary>
    /// The class is wrapping the result of an executed task and adds additional functionality for the caller.
    /// For example, the class can be monitored in a gui to see if the task is already completed or the the executed task had any errors.
    /// </summary>
    public sealed class NotifyTaskCompletion<TResult> : INotifyPropertyChanged
    {
        /// <summary>
        /// Recreated on every Update, so only the most recent handler gets an uncancelled token.
        /// </summary>
        private CancellationTokenSource cancellationSource;
        /// <summary>
        /// Set by the constructor that takes an initial value, and by Update from a task that
        /// ran to completion.
        /// </summary>
        private TResult cachedResult;

        /// <summary>
        /// When enabled, a successfully completed task will result in this result being cached and reused if the
        /// task's future Result is requested during another completion (Update). This means that as the user causes
        /// the task to be updated, they won't see their Result become null temporarily (desired approach if tasks
        /// perform idempotent operations).
        /// 
        /// Default is enabled.
        /// </summary>
        public bool AllowCachedResults { get; set; } = true;

        /// <summary>
        /// Creates and runs a cancellable task using the provided delegate handler
        /// </summary>
        /// <param name="handler">
        /// The delegate/interaction handler of type <see cref="CancellableHandler"/>. 
        /// The cancellation token provided, when invoked in this way will be cancelled 
        /// when <see cref="Update"/> is invoked with a new handler.
        /// </param>
        public NotifyTaskCompletion(CancellableHandler handler)
        {
            // The handler starts running immediately on the thread pool.
            Update(handler);
        }

        /// <summary>
        /// Creates and runs a cancellable task using the provided delegate handler, and initial default Result value that will be immediately available
        /// </summary>
        /// <param name="handler">
        /// The delegate/interaction handler of type <see cref="CancellableHandler"/>
        /// The cancellation token provided, when invoked in this way will be cancelled 
        /// when <see cref="Update"/> is invoked with a new handler.
        /// </param>
        /// <param name="initialValue">
        /// The initial default value to set for this task's result
        /// </param>
        public NotifyTaskCompletion(CancellableHandler handler, TResult initialValue)
        {
            cachedResult = initialValue;
            Update(handler);
        }

        /// <summary>
        /// PropertyChanged Event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Updates and executes a cancellable task using the provided delegate handler
        /// </summary>
        /// <param name="handler">
        /// The delegate/interaction handler of type <see cref="CancellableHandler"/>
        ///  The cancellation token provided, when invoked in this way will be cancelled 
        /// when <see cref="Update"/> is invoked with a new handler.
        /// </param>
        public void Update(CancellableHandler handler)
        {
            //only cancel an active task
            if (cancellationSource != null)
            {
                // Cancellation is cooperative. The previous handler keeps running until it
                // observes its token, and it is not awaited here.
                cancellationSource.Cancel();
            }
            if (Task != null && Task.Status == TaskStatus.RanToCompletion)
            {
                cachedResult = Task.Result;
            }
            cancellationSource = new CancellationTokenSource();
            
            // The token is taken before the lambda is created, so each handler gets its own token.
            var token = cancellationSource.Token;
            Task = System.Threading.Tasks.Task.Run(() => handler(token));

            // A task that has already completed is not watched, so no change notifications are
            // raised for it.
            if (!Task.IsCompleted)
            {
                // Fire-and-forget. The watcher catches all task exceptions itself.
                WatchTaskAsync(Task);
            }
        }

        //when awaiting an incomplete task, run code to notify property changes, etc
        private async Task WatchTaskAsync(Task<TResult> task)
        {
            // Announces the new task so bindings see the running state and the cached or default
            // Result.
            OnPropertyChanged(nameof(Status));
            OnPropertyChanged(nameof(Task));
            OnPropertyChanged(nameof(Result));
            try
            {
                // Faults and cancellation are swallowed here. The outcome is read from the task's
                // status flags below.
                await task;
            }
            catch
            {
            }

            OnPropertyChanged(nameof(Status));
            if (task.IsCanceled)
            {
                OnPropertyChanged(nameof(IsCanceled));
            }
            else if (task.IsFaulted)
            {
                OnPropertyChanged(nameof(IsFaulted));
                OnPropertyChanged(nameof(Exception));
                OnPropertyChanged(nameof(InnerException));
                OnPropertyChanged(nameof(ErrorMessage));
            }
            else
            {
                OnPropertyChanged(nameof(IsSuccessfullyCompleted));
                OnPropertyChanged(nameof(Result));
            }

            OnPropertyChanged(nameof(IsCompleted));
        }

        /// <summary>
        /// The task being executed when accessed through an update
        /// </summary>
        public Task<TResult> Task { get; private set; }

        /// <summary>
        /// Accesses the task's result. Before the task has ran to completion, the cached result is returned if allowed, otherwise the default value.
        /// </summary>
        public TResult Result => 
            Task.Status == TaskStatus.RanToCompletion ? 
                Task.Result 
                : (AllowCachedResults && cachedResult != null) ?
                cachedResult : default;

        /// <summary>
        /// Returns the task's Status via Task.Status - Here for convenience when binding.
        /// </summary>
        public TaskStatus Status => Task.Status;

        /// <summary>
        /// Returns the task's IsCompleted via Task.IsCompleted - Here for convenience when binding.
        /// </summary>
        public bool IsCompleted => Task.IsCompleted;

        /// <summary>
        /// Returns whether the task status is RanToCompletion - Here for convenience when binding.
        /// </summary>
        public bool IsSuccessfullyCompleted => Task.Status == TaskStatus.RanToCompletion;

        /// <summary>
        ///Returns the task's IsCancelled via Task.IsCancelled - Here for convenience when binding.
        /// </summary>
        public bool IsCanceled => Task.IsCanceled;

        /// <summary>
        /// Returns the task's IsFaulted via Task.IsFaulted - Here for convenience when binding.
        /// </summary>
        public bool IsFaulted => Task.IsFaulted;

        /// <summary>
        /// Returns the task's Exception via Task.Exception - Here for convenience when binding.
        /// </summary>
        public AggregateException Exception => Task.Exception;

        /// <summary>
        /// Returns the Exception.InnerException of the task, rather than the AggregateExceptions - Here for convenience when binding.
        /// </summary>
        public Exception InnerException => Exception?.InnerException;

        /// <summary>
        /// Returns the Exception.InnerException.Message of the task, or null if there is no inner exception - Here for convenience when binding.
        /// </summary>
        public string ErrorMessage => InnerException?.Message;

        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Represents a handler that can be invoked with a <see cref="CancellationToken"/>
        /// When the token is cancelled by the next invocation of <see cref="Update"/>,
        /// it should indicate a desire to terminate any further actions indicate with the handler.
        /// </summary>
        /// <param name="token"></param>
        public delegate TResult CancellableHandler(CancellationToken token);
    }
}
