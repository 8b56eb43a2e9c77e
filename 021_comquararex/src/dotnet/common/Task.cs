using System;
using System.Diagnostics;
using System.Threading;

namespace com.quararex.dotnet.common
{
    /// <summary>
    /// Base for a job that runs its run() method on one dedicated, named thread. Subclasses wait on
    /// the shutdown event and exit run() themselves; nothing here stops the thread.
    /// </summary>
    public abstract class Task
    {
        private Thread _thread;
        protected abstract void run();
        private String _name = "TASK";
        /// <summary>
        /// An AutoResetEvent returns to unset once a single wait is released, so one shutdown()
        /// call wakes only one waiter.
        /// </summary>
        private AutoResetEvent _shutdownEvent;

        public Task()
        {
            _shutdownEvent = new AutoResetEvent(false);
        }

        public Task(String name) : this()
        {
            _name = name;
        }

        #region Public methods

        /// <summary>
        /// Determine if the task is still running.
        /// </summary>
        /// <returns>True if the task is still running.</returns>
        public bool isRunning()
        {
            Boolean result = false;
            if (_thread != null)
            {
               // This is true while the thread is alive, including when it is blocked, for example
               // waiting on the shutdown event.
               result = _thread.IsAlive;
            }
            return result;
        }
        
        /// <summary>
        /// Obtain the shutdown Event
        /// </summary>
        /// <returns>The AutoResetEvent that would be triggered when the Task is shutting down</returns>
        protected AutoResetEvent getShutdownEvent()
        {
            return _shutdownEvent;
        }

        /// <summary>
        /// Start the task.
        /// </summary>
        public void start()
        {
            // Each call makes a new thread and overwrites _thread. Calling start() twice leaves
            // the first thread untracked by isRunning() and Join().
            ThreadStart ts = new ThreadStart(run);
            _thread = new Thread(ts);
            _thread.Name = _name;
            _thread.Start();
        }
        
        /// <summary>
        /// Shutdown the task.
        /// </summary>
        /// <remarks>
        /// To ensure as a clean shutdown as necessary you can use the <see cref="Join()"/> method
        /// from the class that is shutting this class down.
        /// </remarks>
        public void shutdown()
        {
            // This only signals. It returns at once, and the thread ends only when run() notices
            // the event and returns.
            _shutdownEvent.Set();
        }

        public void Join()
        {
            if (_thread != null)
            {
                _thread.Join();
            }
        }

        /// <summary>
        /// Returns false when start() was never called, the same result as a timeout. Callers
        /// cannot tell the two cases apart.
        /// </summary>
        public bool Join(int millisecondsTimeout)
        {
            bool result = false;
            if (_thread != null)
            {
                result = _thread.Join(millisecondsTimeout);
            }
            return result;
        }

        public bool Join(TimeSpan timeout)
        {
            bool result = false;
            if (_thread != null)
            {
               result = _thread.Join(timeout);
            }
            return result;
        }
        #endregion
    }

}   
