using System.Threading;
using calnera.ImageAbstraction;

namespace calnera.browser.jobs
{
    /// <summary>
    /// The progress monitor a job runs with; it is cancelled when the job is cancelled.
    /// </summary>
    public class JobProgressMonitor : ProgressMonitor
    {
        public JobProgressMonitor(Job job, CancellationToken token)
            : base(token)
        {
            Job = job;
        }

        public Job Job { get; }
    }
}
