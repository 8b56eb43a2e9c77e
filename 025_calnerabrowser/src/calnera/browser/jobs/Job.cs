using System;
using System.Threading;
using calnera.ImageAbstraction;

namespace calnera.browser.jobs
{
    public delegate void JobFinishedEventHandler(Job job);

    public delegate void JobChangedEventHandler(JobChangedEventArgs args);

    /// <summary>
    /// Tells of a job's new state.
    /// </summary>
    public class JobChangedEventArgs : EventArgs
    {
        public JobChangedEventArgs(Job job, JobState state, JobSchedulingFlags flags)
        {
            Job = job;
            State = state;
            Flags = flags;
        }

        public Job Job { get; }

        public JobState State { get; }

        /// <summary>The flags the job was scheduled with.</summary>
        public JobSchedulingFlags Flags { get; }
    }

    /// <summary>
    /// A piece of long work. Subclasses do the work in run, on a background thread of the job
    /// manager; the monitor passed in reports progress and tells of cancellation.
    /// </summary>
    public abstract partial class Job
    {
        private CancellationTokenSource m_cancellation = new CancellationTokenSource();

        protected Job()
        {
            Name = GetType().Name;
        }

        /// <summary>The name shown with the job's progress.</summary>
        public string Name { get; set; }

        /// <summary>Jobs whose rules conflict do not run at the same time.</summary>
        public ISchedulingRule Rule { get; set; }

        public JobResult Result { get; private set; }

        public JobState State { get; private set; }

        /// <summary>The monitor of the current or last run; null before the job has started.</summary>
        public JobProgressMonitor ProgressMonitor { get; private set; }

        /// <summary>Raised on the job's thread once the job has ended (or was discarded).</summary>
        public event JobFinishedEventHandler JobFinished;

        /// <summary>Raised on every change of State.</summary>
        public event JobChangedEventHandler JobChanged;

        public abstract JobResult run(IProgressMonitor monitor);

        /// <summary>
        /// Whether the job is one of a family; cancelFamily cancels the jobs that answer true.
        /// </summary>
        public virtual bool belongsTo(object family)
        {
            return false;
        }

        /// <summary>
        /// Releases what the job holds once it is no longer needed.
        /// </summary>
        public virtual void Free()
        {
        }

        /// <summary>True once cancellation was asked for.</summary>
        public bool IsCanceled => m_cancellation.IsCancellationRequested;

        internal CancellationToken Token => m_cancellation.Token;

        internal void RequestCancel()
        {
            m_cancellation.Cancel();
        }

        /// <summary>
        /// Readies a job that has ended for another run.
        /// </summary>
        internal void Reset()
        {
            if (m_cancellation.IsCancellationRequested)
            {
                m_cancellation = new CancellationTokenSource();
            }
            Result = JobResult.None;
        }

        /// <summary>Set by the job manager while the job is scheduled, to pass on state changes.</summary>
        internal JobChangedEventHandler ManagerChanged;

        internal void SetState(JobState state, JobSchedulingFlags flags)
        {
            State = state;
            var args = new JobChangedEventArgs(this, state, flags);
            JobChanged?.Invoke(args);
            ManagerChanged?.Invoke(args);
        }

        internal JobProgressMonitor CreateMonitor()
        {
            ProgressMonitor = new JobProgressMonitor(this, Token);
            return ProgressMonitor;
        }

        /// <summary>
        /// Runs the job on the calling thread and returns its result; it does not end the job
        /// (see Finish). An exception is logged, handed out and counts as Failed.
        /// </summary>
        internal JobResult RunInternal(IProgressMonitor monitor, JobSchedulingFlags flags, out Exception error)
        {
            error = null;
            Result = JobResult.None;
            SetState(JobState.Running, flags);
            try
            {
                BeforeRun();
                try
                {
                    return run(monitor);
                }
                finally
                {
                    AfterRun();
                }
            }
            catch (Exception e)
            {
                Microsoft.Extensions.Logging.Log4NetCompatibility.Error(Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(Job)), "Job '" + Name + "' failed.", e);
                error = e;
                return JobResult.Failed;
            }
        }

        /// <summary>Called on the job's thread right before run.</summary>
        internal virtual void BeforeRun()
        {
        }

        /// <summary>Called on the job's thread right after run, also when it threw.</summary>
        internal virtual void AfterRun()
        {
        }

        internal void Finish(JobResult result, JobSchedulingFlags flags)
        {
            Result = result;
            SetState(EndState(result), flags);
            JobFinished?.Invoke(this);
        }

        internal void Discard(JobSchedulingFlags flags)
        {
            Result = JobResult.None;
            SetState(JobState.Discarded, flags);
            JobFinished?.Invoke(this);
        }

        private static JobState EndState(JobResult result)
        {
            switch (result)
            {
                case JobResult.Failed:
                    return JobState.Failed;
                case JobResult.Canceled:
                    return JobState.Canceled;
                default:
                    return JobState.Completed;
            }
        }
    }
}
