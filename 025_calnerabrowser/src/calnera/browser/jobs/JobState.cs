namespace calnera.browser.jobs
{
    /// <summary>
    /// Where a job is in its life: created, queued, running, then one of the end states.
    /// </summary>
    public enum JobState
    {
        Created = 0,
        /// <summary>Not scheduled yet: a job is initialized while it waits to be scheduled.</summary>
        New = Created, Waiting = Created,

        /// <summary>Scheduled and waiting for a conflicting job to end.</summary>
        Queued = 1,
        Scheduled = Queued, WaitingForChilds = Queued,

        Running = 2,
        Executing = Running,

        /// <summary>Run returned a result that is neither a failure nor a cancellation.</summary>
        Completed = 3,
        Finished = Completed, Done = Completed, JS_done = Completed, COMPLETING = Completed,

        /// <summary>Run returned Canceled.</summary>
        Canceled = 4,
        Cancelled = Canceled, Aborted = Canceled,

        /// <summary>Run returned Failed or threw.</summary>
        Failed = 5,

        /// <summary>Cancelled while queued; run was never called.</summary>
        Discarded = 6,
    }
}
