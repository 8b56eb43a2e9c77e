namespace calnera.browser.jobs
{
    /// <summary>
    /// The outcome a job's run returns. The callers name the same outcome in several ways, so
    /// each outcome carries its other names as aliases of one value.
    /// </summary>
    public enum JobResult
    {
        /// <summary>The job has not run (yet), or was discarded before it ran.</summary>
        None = 0,

        Success = 1,
        OK = Success, Ok = Success, Okay = Success, success = Success, SUCCESS = Success,
        Succeeded = Success, SUCCEEDED = Success, Succeed = Success, Successful = Success,
        Successfull = Success, Sucessful = Success, Finished = Success, FINISHED = Success,
        FinishedOK = Success, FINISHED_OK = Success, FINISH_OK = Success, Completed = Success,
        COMPLETED = Success, COMPLETE = Success, Done = Success, DONE = Success, JR_ok = Success,
        JOB_FINISHED = Success, ResultOk = Success, JobOk = Success, JOB_RESULT_SUCCESS = Success,

        Failed = 2,
        FAILED = Failed, Failure = Failed, FAILURE = Failed, failure = Failed, Error = Failed,
        ERROR = Failed, JOB_FAILED = Failed, FINISHED_WITH_ERROR = Failed, FINISHED_ERROR = Failed,
        FINISH_ERROR = Failed, JR_error = Failed, ResultError = Failed, JobError = Failed,
        JOB_RESULT_FAIL = Failed, JOB_RESULT_ERROR = Failed,

        Canceled = 3,
        CANCELED = Canceled, Cancelled = Canceled, CANCELLED = Canceled, Cancel = Canceled,
        CANCEL = Canceled, Aborted = Canceled, ABORTED = Canceled, JR_canceled = Canceled,
        JOB_CANCELED = Canceled, JobCanceled = Canceled, FINISH_CANCELED = Canceled,
        FINISHED_CANCEL = Canceled, CanceledByUserRequest = Canceled,

        /// <summary>The job had nothing to do.</summary>
        Skipped = 4,
        NOT_NEEDED = Skipped,

        /// <summary>The job finished, with a warning for the user.</summary>
        Warning = 5,

        /// <summary>The user declined to go on; nothing was changed.</summary>
        NOT_USER_ACCEPTED = 6,

        /// <summary>The job ended without a result worth reporting.</summary>
        Ignore = 7,
    }
}
