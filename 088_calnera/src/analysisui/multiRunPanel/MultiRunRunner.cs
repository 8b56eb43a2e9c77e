/*
 * Runs one analysis pipeline over a queue of images, one batch job at a time, and raises start,
 * progress, finish and completion events. StartMultiRun builds the shared run settings.
 * RunNextItem schedules a job for the head of the queue, and OnJobFinished removes that item
 * unless its job was canceled, then moves on to the next. Changes to state and to the current job
 * happen under m_syncRoot, while cancelling, scheduling and raising events happen after the lock
 * is released. A stop request goes from Running through Stopping to Stopped, and ContinueRunning
 * resumes from the same queue, so the canceled item runs again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using calnera.analysis.core;
using calnera.analysisui.documents;
using calnera.analysisui.jobs;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.analysisui.aggregation;
using Job = calnera.browser.jobs.Job;

namespace calnera.analysisui.multiRunPanel;

internal class MultiRunRunner
{
    /// <summary>
    /// ProgressChanged can also be raised from RunnerProgress's System.Threading.Timer callback,
    /// which runs on a thread-pool thread.
    /// </summary>
    public event EventHandler<ProgressChangedArgs> ProgressChanged;
    public event EventHandler<PipelineRunFinishedArgs> PipelineRunFinished;
    public event EventHandler<PipelineRunStartedArgs> PipelineRunStarted;
    public event EventHandler<MultiRunFinishedArgs> MultiRunFinished;

    /// <summary>
    /// Serializes changes to RunnerState, m_runOptions and m_currentJobInfo.
    /// </summary>
    private readonly object m_syncRoot = new();

    /// <summary>
    /// Settings for the active run; null before a run starts, after Reset and once the queue
    /// drains.
    /// </summary>
    private InternalRunSettings m_runOptions;
    /// <summary>
    /// The job in flight, or null between jobs; OnJobFinished compares against it to ignore
    /// notifications from other jobs.
    /// </summary>
    private CurrentJobInfo m_currentJobInfo;

    internal RunnerState RunnerState { get; private set; }

    /// <summary>
    /// Copies the items into a queue first, so later changes to the caller's sequence don't affect
    /// the run. An empty sequence sets Completed and returns without raising events, and a call
    /// while Running or Stopping is ignored. With autoStart false the run is prepared in Stopped
    /// state and waits for ContinueRunning.
    /// </summary>
    internal void StartMultiRun(IEnumerable<MultiRunnerItem> runnerItems, IDocument document, PipelineDescriptor pipeline, bool autoStart = true)
    {
        Queue<MultiRunnerItem> itemsStack = new Queue<MultiRunnerItem>(runnerItems);

        lock (m_syncRoot)
        {
            if (itemsStack.Count == 0)
            {
                RunnerState = RunnerState.Completed;
                return;
            }

            if (RunnerState != RunnerState.Stopped && RunnerState != RunnerState.Completed)
            {
                return;
            }

            RunnerState = autoStart ? RunnerState.Running : RunnerState.Stopped;

            // The provider's timer starts ticking as soon as it is constructed.
            RunnerProgress progress = new RunnerProgress(UpdateCurrentItemProgress);
            m_runOptions = new InternalRunSettings
            {
                ItemsToRunQueue = itemsStack,
                Document = document,
                Pipeline = pipeline,
                Progress = progress
            };

            // Every item of an aggregating run receives the same run id and configuration hash,
            // which MultiRunnerBatchItem writes into the aggregation operation.
            if (ConfigAggregateViewModelFactory.HasAggregationOperation(pipeline))
            {
                m_runOptions.AggregationRunId = pipeline.PipelineId.ToString();
                m_runOptions.AggregationRunConfig = pipeline.ConfigurationHash;
            }
        }

        if (autoStart)
        {
            RunNextItem();
        }
    }

    public bool IsStoppedOrStopping() => RunnerState is RunnerState.Stopped or RunnerState.Stopping;

    /// <summary>
    /// Acts only while Running. With no job in flight it stops at once; otherwise it enters
    /// Stopping, and OnJobFinished moves it to Stopped when the canceled job reports back.
    /// </summary>
    internal void CancelJobAndStop()
    {
        Job jobToCancel = null;

        lock (m_syncRoot)
        {
            if (RunnerState != RunnerState.Running)
            {
                return;
            }

            jobToCancel = m_currentJobInfo?.JobWrapper;
            RunnerState = jobToCancel == null ? RunnerState.Stopped : RunnerState.Stopping;
        }

        if (jobToCancel != null)
        {
            Browser.JobManager.cancelJob(jobToCancel);
        }
    }

    internal void ContinueRunning()
    {
        lock (m_syncRoot)
        {
            if (RunnerState != RunnerState.Stopped || m_runOptions == null)
            {
                return;
            }

            RunnerState = RunnerState.Running;
        }

        RunNextItem();
    }

    /// <summary>
    /// Clears the run so a new one can start; returns false while Running or Stopping.
    /// </summary>
    internal bool Reset()
    {
        lock (m_syncRoot)
        {
            if (RunnerState != RunnerState.Stopped && RunnerState != RunnerState.Completed)
            {
                return false;
            }

            m_runOptions = null;
            m_currentJobInfo = null;
            RunnerState = RunnerState.Completed;
        }

        return true;
    }

    /// <summary>
    /// Schedules the queue head without removing it, because the item leaves the queue only when
    /// its job finishes. On an empty queue it sets Completed, disposes the settings and raises
    /// MultiRunFinished with isCanceled false.
    /// </summary>
    private void RunNextItem()
    {
        bool isCompleted = false;
        CurrentJobInfo jobInfo = null;
        
        lock (m_syncRoot)
        {
            if (RunnerState != RunnerState.Running || m_runOptions == null)
            {
                return;
            }

            if (m_runOptions.ItemsToRunQueue.TryPeek(out MultiRunnerItem startItem))
            {
                jobInfo = CreateJobInfo(m_runOptions, startItem);
                // The finish handler is attached before the job is scheduled.
                jobInfo.JobWrapper.JobFinished += OnJobFinished;

                Browser.JobManager.registerProgressProvider(m_runOptions.Progress, jobInfo.JobWrapper);
                m_currentJobInfo = jobInfo;
            }
            else
            {
                RunnerState = RunnerState.Completed;
                m_runOptions?.Dispose();
                m_runOptions = null;
                isCompleted = true;
            }
        }
        
        if (isCompleted)
        {
            MultiRunFinished?.Invoke(this, new MultiRunFinishedArgs(false));
        }

        if (jobInfo != null)
        {
            // Both run after the lock is released, when the new current job is already recorded.
            Browser.JobManager.schedule(jobInfo.JobWrapper);
            PipelineRunStarted?.Invoke(this, new PipelineRunStartedArgs(jobInfo.Source));
        }
    }

    /// <summary>
    /// Builds a new batch item and job for each queue item, with the error handler bound to the
    /// same batch item whose Warnings and Errors later go into PipelineRunFinishedArgs.
    /// </summary>
    private static CurrentJobInfo CreateJobInfo(InternalRunSettings settings, MultiRunnerItem source)
    {
        MultiRunnerBatchItem batchItem = new MultiRunnerBatchItem(settings.Document, source);

        batchItem.AggregationRunId = settings.AggregationRunId;
        batchItem.AggregationRunConfig = settings.AggregationRunConfig;

        BatchAnalysisJob batchAnalysisJob = new BatchAnalysisJob()
        {
            RevertOnCancel = true,
            SuppressSummaryErrors = true,
            Item = batchItem,
            ErrorHandler = new MultiRunErrorHandler(batchItem)
        };

        batchAnalysisJob.SetPipelineXML(settings.Pipeline.SerializedPipeline);
        batchAnalysisJob.PipelineId = settings.Pipeline.PipelineId.ToString(System.Globalization.CultureInfo.InvariantCulture);

        AnalysisJobWrapper jobWrapper = new AnalysisJobWrapper(batchAnalysisJob);
        CurrentJobInfo jobInfo = new CurrentJobInfo
        {
            BatchItem = batchItem,
            BatchAnalysisJob = batchAnalysisJob,
            JobWrapper = jobWrapper,
            Source = source
        };

        return jobInfo;
    }

    /// <summary>
    /// Returns early for any job that isn't the current one, such as a late finish after Reset. A
    /// finish during Stopping ends the run as canceled without scheduling more. A canceled job
    /// leaves its item at the queue head, and any other result removes it.
    /// </summary>
    private void OnJobFinished(Job job)
    {
        bool isStopping = false;
        bool continueNext = true;
        PipelineRunFinishedArgs args = null;
        CurrentJobInfo jobInfo = null;

        lock (m_syncRoot)
        {
            jobInfo = m_currentJobInfo;
            if (jobInfo == null || jobInfo.JobWrapper != job)
            {
                return;
            }

            // Once cleared, later timer ticks for this job fail the match in
            // UpdateCurrentItemProgress and are ignored.
            m_currentJobInfo = null;

            if (RunnerState == RunnerState.Stopping)
            {
                RunnerState = RunnerState.Stopped;
                isStopping = true;
                continueNext = false;
            }

            if (job.Result != JobResult.Canceled && m_runOptions != null)
            {
                m_runOptions.ItemsToRunQueue.Dequeue();
            }

            args = new PipelineRunFinishedArgs
            {
                MultiRunItem = jobInfo.Source,
                JobResult = job.Result,
                Warnings = jobInfo.BatchItem.Warnings,
                Errors = jobInfo.BatchItem.Errors,
                RunTime = DateTime.Now - jobInfo.JobWrapper.StartTime
            };
        }

        // Forces a final 100 percent; since progress only rises, no later update can lower it.
        UpdateCurrentItemProgress(100, jobInfo);
        PipelineRunFinished?.Invoke(this, args);
        if (isStopping)
        {
            MultiRunFinished?.Invoke(this, new MultiRunFinishedArgs(true));
        }

        if (continueNext)
        {
            RunNextItem();
        }
    }

    private void UpdateCurrentItemProgress(Job job, int progressInPercentage)
    {
        CurrentJobInfo jobInfo = m_currentJobInfo;
        if (jobInfo != null && jobInfo.JobWrapper == job)
        {
            UpdateCurrentItemProgress(progressInPercentage, jobInfo);
        }
    }

    /// <summary>
    /// Raises ProgressChanged only when the percentage increases, so ticks of 40, 40, 35, 60 give
    /// events for 40 and 60. With an open pipeline of 5 operations and index 2 active,
    /// CurrentOperationSteps is 3 and TotalOperationSteps is 4. A closed or null pipeline gives -1
    /// for both.
    /// </summary>
    private void UpdateCurrentItemProgress(int progressInPercentage, CurrentJobInfo jobInfo)
    {
        MultiRunnerBatchItem currentBatchItem = jobInfo.BatchItem;
        Pipeline currentPipeline = jobInfo.BatchAnalysisJob.Pipeline;

        if (currentBatchItem.ProgressInPercentage < progressInPercentage)
        {
            currentBatchItem.ProgressInPercentage = progressInPercentage;
            string activeOperationName = string.Empty;
            int currentOperationSteps = -1;
            int totalOperationSteps = 0;
            if (currentPipeline is { IsClosed: false })
            {
                activeOperationName = currentPipeline.ActiveOperation?.Name ?? string.Empty;
                currentOperationSteps = currentPipeline.ActiveOperation != null ? currentPipeline.ActiveOperationIndex + 1 : -1;
                totalOperationSteps = currentPipeline.Count;
            }

            ProgressChangedArgs args = new ProgressChangedArgs
            {
                MultiRunItem = jobInfo.Source,
                ProgressInPercentage = progressInPercentage,
                ActiveOperationName = activeOperationName,
                CurrentOperationSteps = currentOperationSteps,
                TotalOperationSteps = totalOperationSteps - 1
            };
            this.ProgressChanged?.Invoke(this, args);
        }
    }

    /// <summary>
    /// Groups the objects for one scheduled item so that handlers can map a job back to its source
    /// item.
    /// </summary>
    private class CurrentJobInfo
    {
        public required MultiRunnerItem Source {get; init;}
        public required BatchAnalysisJob BatchAnalysisJob {get; init;}
        public required AnalysisJobWrapper JobWrapper {get; init;}
        public required MultiRunnerBatchItem BatchItem {get; init;}
    }

    private class InternalRunSettings : IDisposable
    {
        public required Queue<MultiRunnerItem> ItemsToRunQueue { get; init; }
        public required IDocument Document { get; init; }
        public required PipelineDescriptor Pipeline { get; init; }
        public string AggregationRunId { get; set; }
        public string AggregationRunConfig { get; set; }
        public required RunnerProgress Progress { get; init; }

        public void Dispose()
        {
            ItemsToRunQueue?.Clear();
            Progress?.Dispose();
        }
    }
}

/// <summary>
/// Polls the current progress monitor every second and forwards its job and percentage. Between
/// EndProgress and the next BeginProgress the ticks do nothing, and the timer runs until Dispose.
/// </summary>
internal class RunnerProgress : IJobProgressProvider, IDisposable
{
    private Timer m_timer;

    private JobProgressMonitor m_monitor;

    private readonly Action<Job, int> m_updateProgressAction;

    public RunnerProgress(Action<Job, int> updateCurrentItemProgress)
    {
        m_updateProgressAction = updateCurrentItemProgress;
        m_timer = new Timer(TimerTick, null, 0, 1000);
    }


    public void BeginProgress(JobProgressMonitor jobProgressMonitor)
    {
        m_monitor = jobProgressMonitor;
    }

    public void EndProgress(JobProgressMonitor jobProgressMonitor)
    {
        m_monitor = null;
    }

    private void TimerTick(object _)
    {
        JobProgressMonitor monitor = m_monitor;
        if (monitor != null)
        {
            m_updateProgressAction.Invoke(monitor.Job, monitor.Percentage);
        }
    }

    public void Dispose()
    {
        m_timer.Dispose();
    }
}

/// <summary>
/// IsCanceled is true when a stop request ended the run after its job finished, and false when the
/// queue drained.
/// </summary>
internal class MultiRunFinishedArgs : EventArgs
{
    public MultiRunFinishedArgs(bool isCanceled)
    {
        IsCanceled = isCanceled;
    }

    public bool IsCanceled { get; }
}

internal class PipelineRunFinishedArgs : EventArgs
{
    public required MultiRunnerItem MultiRunItem { get; init; }
    public required IEnumerable<string> Warnings { get; init; }
    public required IEnumerable<ErrorDescription> Errors { get; init; }
    public required JobResult JobResult { get; init; }
    public required TimeSpan RunTime { get; init; }
}

internal class PipelineRunStartedArgs : EventArgs
{
    public PipelineRunStartedArgs(MultiRunnerItem item)
    {
        MultiRunItem = item;
    }

    public MultiRunnerItem MultiRunItem { get; }
}

internal class ProgressChangedArgs : EventArgs
{
    public required MultiRunnerItem MultiRunItem { get; init; }
    public required int ProgressInPercentage { get; init; }
    public required int TotalOperationSteps { get; init; }
    public required int CurrentOperationSteps { get; init; }
    public required string ActiveOperationName { get; init; }
}
