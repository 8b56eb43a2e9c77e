using System;
using calnera.ImageAbstraction;

namespace calnera.browser.jobs
{
    /// <summary>
    /// Runs a job inline on the calling thread, outside the job manager's queue; the caller
    /// waits for its result.
    /// </summary>
    public static class JobRunner
    {
        /// <summary>Runs the job; an exception from run ends the job as Failed and is rethrown.</summary>
        public static JobResult RunJob(Job job, IProgressMonitor monitor = null)
        {
            JobResult result = Run(job, monitor, out Exception error);
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        /// <summary>Runs the job; an exception from run is logged and ends the job as Failed.</summary>
        public static JobResult RunSafe(Job job, IProgressMonitor monitor = null)
        {
            return Run(job, monitor, out _);
        }

        private static JobResult Run(Job job, IProgressMonitor monitor, out Exception error)
        {
            if (job == null)
            {
                throw new ArgumentNullException(nameof(job));
            }
            job.Reset();
            IProgressMonitor jobMonitor = monitor ?? job.CreateMonitor();
            JobResult result = job.RunInternal(jobMonitor, JobSchedulingFlags.Wait, out error);
            job.Finish(result, JobSchedulingFlags.Wait);
            return result;
        }
    }
}
