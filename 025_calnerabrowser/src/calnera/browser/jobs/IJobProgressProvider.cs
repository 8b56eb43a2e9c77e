namespace calnera.browser.jobs
{
    /// <summary>
    /// Shows the progress of jobs it is registered for: BeginProgress when such a job starts,
    /// EndProgress when it ends. Both are called on the job's thread.
    /// </summary>
    public interface IJobProgressProvider
    {
        void BeginProgress(JobProgressMonitor jobProgressMonitor);

        void EndProgress(JobProgressMonitor jobProgressMonitor);
    }
}
