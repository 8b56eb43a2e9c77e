using System.Collections.Generic;

namespace calnera.browser.jobs
{
    /// <summary>
    /// Runs jobs on background threads, one after another where their scheduling rules conflict.
    /// </summary>
    public interface IJobManager
    {
        /// <summary>Raised for every state change of every scheduled job.</summary>
        event JobChangedEventHandler JobChanged;

        void schedule(Job job);

        void schedule(Job job, JobSchedulingFlags flags);

        /// <summary>Cancels the job: a queued job is discarded, a running one is told to stop.</summary>
        void cancelJob(Job job);

        /// <summary>Cancels every scheduled job that belongs to the family.</summary>
        void cancelFamily(object family);

        /// <summary>Cancels every scheduled job that holds this very rule.</summary>
        void cancelJobs(ISchedulingRule rule);

        /// <summary>The jobs queued or running now.</summary>
        IEnumerable<Job> getAllJobs();

        void registerProgressProvider(IJobProgressProvider provider, Job job);

        void registerFamilyProgressProvider(IJobProgressProvider provider, object family);

        void unregisterFamilyProgressProvider(IJobProgressProvider provider, object family);
    }
}
