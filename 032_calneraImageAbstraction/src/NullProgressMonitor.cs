using System;
using System.Threading;

namespace calnera.ImageAbstraction
{
    /// <summary>A progress monitor which does nothing during starts, stops, progress updates, etc.</summary>
    public class NullProgressMonitor : IProgressMonitor
    {
        /// <summary>
        /// Stays the default token when constructed without one, so cancellation is never reported.
        /// </summary>
        private CancellationToken m_token;

        /// <summary>Initializes a new instance of the <see cref="NullProgressMonitor" /> class.</summary>
        public NullProgressMonitor()
        { }

        /// <summary>Initializes a new instance of the <see cref="NullProgressMonitor" /> class.</summary>
        /// <param name="token">The token.</param>
        public NullProgressMonitor(CancellationToken token)
        {
            m_token = token;
        }

        /// <summary>Initializes a new instance of the <see cref="NullProgressMonitor" /> class.</summary>
        /// <param name="parent">The parent.</param>
        public NullProgressMonitor(ICancelMonitor parent)
        {
            // A null parent is accepted and leaves the token uncancellable.
            if (parent != null)
            {
                m_token = parent.Token;
            }
        }

        /// <summary>Occurs when progress has changed.</summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>Gets a value indicating whether this instance is canceled.</summary>
        public bool IsCanceled => m_token.IsCancellationRequested;

        /// <summary>Gets the percentage of the total work which has been done.</summary>
        public int Percentage => 0;

        /// <summary>Gets the fractional progress.</summary>
        public double Progress => 0;

        /// <summary>Gets or sets the sub-task - we don't care!.</summary>
        public string SubTask
        {
            // Always returns null. Callers must not rely on reading back a value they set.
            get => null;
            set { }
        }

        /// <summary>Gets or sets the task - we don't care!.</summary>
        public string Task
        {
            get => null; set
            {
                /* e.g. NOP */
            }
        }

        /// <summary>Gets the total amount of work we intend to complete.</summary>
        public double TotalWork => 0;

        /// <summary>Gets the amount of work done so far.</summary>
        public double WorkDone => 0;

        /// <summary>Gets the token.</summary>
        public CancellationToken Token => m_token;

        /// <summary>Begins a top-level Task of a given size.</summary>
        /// <param name="totalWork">Size of the new task.</param>
        public void BeginTask(double totalWork)
        {
            /* e.g. NOP */
        }

        /// <summary>Begins a top-level Task of a given size and given name.</summary>
        /// <param name="task">The name of this task.</param>
        /// <param name="totalWork">Size of the new task.</param>
        public void BeginTask(string task, double totalWork)
        {
            /* e.g. NOP */
        }

        /// <summary>indicates we have completed all the work (setting the work done to the totalWork).</summary>
        public void Done()
        {
            /* e.g. NOP */
        }

        /// <summary>One unit of work is done on a top-level task.</summary>
        public void Worked()
        {
            /* e.g. NOP */
        }

        /// <summary>Some amount of work is done on a top-level task.</summary>
        /// <param name="increment">The size of the increment just done.</param>
        public void Worked(double increment)
        {
            /* e.g. NOP */
        }

        /// <summary>
        /// Ignored. Parallel monitors call this after every Worked, so it must stay cheap.
        /// </summary>
        public void SetWorkDone(double workDone)
        {
            /* e.g. NOP */
        }

        /// <summary>Raises the progress changed event by calling all the event handlers registered for it.</summary>
        /// <param name="change">The change that just occurred.</param>
        protected void OnProgressChanged(ProgressMonitorChanges change)
        {
            // The null-conditional call avoids throwing when no handler is subscribed.
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(change));
        }
    }
}
