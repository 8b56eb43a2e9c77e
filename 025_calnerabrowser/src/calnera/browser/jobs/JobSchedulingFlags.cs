using System;

namespace calnera.browser.jobs
{
    /// <summary>
    /// How the job manager schedules a job. Callers name the same behaviour in several ways, so
    /// each flag carries its other names as aliases. Names that ask for the default (a job on its
    /// own background thread, queued behind conflicting jobs) are aliases of None.
    /// </summary>
    [Flags]
    public enum JobSchedulingFlags
    {
        None = 0,
        Default = None, NoSchedulingFlags = None, BasicJob = None, SAME_SCHEDULING = None,
        Background = None, BACKGROUND = None, BackgroundJob = None, OnBackgroundThread = None,
        ScheduleOnSeparateThread = None, ASYNCHRONOUS = None, ExecuteAsynchronously = None,
        Continuation = None, Freestanding = None, Attached = None, Scheduled = None,
        MAIN_QUEUE = None, InternalQueue = None, CurrentDocument = None, Browser_KeyFrame = None,
        PriorityIsExportMeasurements = None, JOB_FLAG_IMAGE_READWRITE = None,
        TrainAndOpenInPipline = None, LimitResourceUsage = None, UI = None, UseSpawnProcess = None,
        triggeringEventIssuer = None,

        /// <summary>schedule returns only when the job has finished.</summary>
        Wait = 1,
        WaitForCompletion = Wait, WaitHandle = Wait, ExecuteWait = Wait, Synchron = Wait,
        Sync = Wait, RunSynchronously = Wait, UIThread_Execute_Synchronous = Wait, Modal = Wait,
        ExecuteModal = Wait, ShowModally = Wait, BasicBlockingJob = Wait, BLOCKING_FLAG = Wait,
        userActionRequired = Wait, SuggestJobAttachWindow = Wait, InteractiveMode = Wait,

        /// <summary>The job's progress is shown to the user.</summary>
        ShowProgress = 2,
        ShowProgressDialog = ShowProgress, Focus = ShowProgress, PersistVisible = ShowProgress,

        /// <summary>The job runs alone: it conflicts with every other job.</summary>
        Exclusive = 4,
        UseGlobalExclusion = Exclusive, ExclusivelyStorage = Exclusive,

        /// <summary>The job starts at once, even while a conflicting job runs.</summary>
        Immediately = 8,
        StartImmediately = Immediately, IMMEDIATE = Immediately, LAUNCHIMMEDIATE = Immediately,
        ForceRun = Immediately,

        /// <summary>Queued jobs of the same kind are discarded; only the newest one runs.</summary>
        RemoveFamily = 16,
        IgnoreMultipleJobsPerScope = RemoveFamily, Throttle = RemoveFamily,

        /// <summary>The job's Free is called once it has finished.</summary>
        AutoDelete = 32,

        /// <summary>The job goes to the head of the queue.</summary>
        HighPriority = 64,
    }
}
