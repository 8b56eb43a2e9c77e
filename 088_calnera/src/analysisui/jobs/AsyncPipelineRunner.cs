/*
 * Runs, undoes and resets the operations of an experiment's analysis pipeline as background jobs
 * on the browser's job manager. It reports start, progress, cancellation and completion through
 * events. Each public entry point claims the m_busy flag under lock(this), raises RunAsyncStarted,
 * then schedules a job built with this runner; a request that arrives while busy is dropped. The
 * work methods DoWork, UndoWork and DoResetAll take the pipeline's lock and, on their normal
 * paths, clear m_busy before raising RunAsyncCompleted. Running moves the active operation forward
 * one step at a time, and undo resets operations backwards from it.
 */
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.runner;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace calnera.analysisui.jobs
{
	public class RunAsyncEventArgs : System.EventArgs
	{
		public RunAsyncEventArgs(bool isUndo, OperationResult result)
		{
			IsUndo = isUndo;
			Result = result;
		}

		public bool IsUndo { get; }

		public OperationResult Result { get; }
	}

	public class AsyncPipelineRunner
	{
		/// <summary>
		/// Sentinel step count meaning the whole pipeline; RunCore turns it into pipeline.Count and
		/// SavePipeline into Items.Count.
		/// </summary>
		public const int RunAll = -1;
		private calnera.analysis.core.Pipeline m_pipeline;
		private calnera.analysis.ui.Experiment m_experiment;
		/// <summary>
		/// Set under lock(this) by each entry point and cleared by the work methods; while it is
		/// true, new run, undo and reset requests return without doing anything.
		/// </summary>
		private bool m_busy;
		/// <summary>
		/// The last scheduled run job, kept so CancelAsync can cancel it; reset and undo jobs are
		/// not stored here.
		/// </summary>
		private AsyncPipelineRunnerJob m_pipelineRunnerJob;

		public AsyncPipelineRunner(analysis.ui.Experiment experiment)
		{
			m_experiment = experiment;
			m_pipeline = experiment.Pipeline;
			m_busy = false;
		}

		public bool IsBusy
		{
			get { return m_busy; }
		}

		/// <summary>
		/// Switches to the UI thread, then claims m_busy and schedules an exclusive reset job;
		/// RunAsyncStarted is raised with isUndo true.
		/// </summary>
		public void ResetAll(bool revertChanges, bool saveChanges)
		{
			BrowserUI.RunUI(() =>
			{
				lock (this)
				{
					if (m_busy)
						return;
					m_busy = true;
				}

				OnRunAsyncStarted(true);
				var asyncPipelineResetJob = new AsyncPipelineResetJob(this, m_experiment.SourceDocument, revertChanges, saveChanges);
				Browser.JobManager.schedule(asyncPipelineResetJob, JobSchedulingFlags.Exclusive);
			});
		}

		/// <summary>
		/// Same steps as RunAsync(1).
		/// </summary>
		public void RunNextAsync()
		{
			lock (this)
			{
				if (m_busy)
					return;
				m_busy = true;
			}

			OnRunAsyncStarted(false);
			SavePipeline(1);
			UpdateCompatibilty();

			m_pipelineRunnerJob = new AsyncPipelineRunnerJob(this, m_experiment.SourceDocument, 1);
			Browser.JobManager.schedule(m_pipelineRunnerJob);
		}

		/// <summary>
		/// Unlike ResetAll and UndoN this runs on the caller's thread. The pipeline is saved and
		/// compatibility settings are applied synchronously before the job is scheduled.
		/// </summary>
		public void RunAsync(int steps)
		{
			lock (this)
			{
				if (m_busy)
					return;
				m_busy = true;
			}

			OnRunAsyncStarted(false);
			SavePipeline(steps);
			UpdateCompatibilty();

			m_pipelineRunnerJob = new AsyncPipelineRunnerJob(this, m_experiment.SourceDocument, steps);
			Browser.JobManager.schedule(m_pipelineRunnerJob);
		}

		public void Undo()
		{
			UndoN(1);
		}

		/// <summary>
		/// Runs on the UI thread like ResetAll and schedules an exclusive undo job for up to steps
		/// operations.
		/// </summary>
		public void UndoN(int steps)
		{
			BrowserUI.RunUI(() =>
			{
				lock (this)
				{
					if (m_busy)
						return;
					m_busy = true;
				}

				OnRunAsyncStarted(true);

				var asyncPipelineUndoJob = new AsyncPipelineUndoJob(this, m_experiment.SourceDocument, steps);
				Browser.JobManager.schedule(asyncPipelineUndoJob, JobSchedulingFlags.Exclusive);
			});
		}

		/// <summary>
		/// Raises CancellationRequested before asking the job manager to cancel the stored run job,
		/// then forgets the job.
		/// </summary>
		public void CancelAsync()
		{
			CancellationRequested?.Invoke(this, EventArgs.Empty);

			Browser.JobManager.cancelJob(m_pipelineRunnerJob);
			m_pipelineRunnerJob = null;
		}

		public event global::System.EventHandler<calnera.analysisui.jobs.RunAsyncEventArgs> RunAsyncStarted;

		public event global::System.EventHandler<calnera.analysisui.jobs.RunAsyncEventArgs> RunAsyncCompleted;

		public event global::System.EventHandler CancellationRequested;
		public event EventHandler RunAsyncResetting;
		public event global::System.ComponentModel.ProgressChangedEventHandler ProgressChanged;

		/// <summary>
		/// Runs up to numSteps operations, or all of them for RunAll, under the pipeline lock and
		/// forwards the monitor's progress to ProgressChanged. If RunCore throws, handleException
		/// reports it and result stays Ok, so no reset follows; an error or cancel result instead
		/// resets the operation that stopped the run.
		/// </summary>
		internal void DoWork(int numSteps, IProgressMonitor monitor)
		{

			using (var pipelineLock = new calnera.analysis.core.Lock(m_pipeline.SyncRoot))
			{
				// On a failed lock or empty pipeline, the method clears m_busy and raises
				// RunAsyncCompleted without running any step.
				if (pipelineLock.Failed || m_pipeline.Count == 0)
				{
					lock (this)
					{
						m_busy = false;
					}
					OnRunAsyncCompleted(false, OperationResult.Ok());
					return;
				}

				// Gives RunNextCore an operation to start from.
				if (m_pipeline.ActiveOperation == null)
					m_pipeline.ActivateFirstOperation();

				var metricLogger = AnalysisCore.LoggerFactory.CreateLogger<analysis.runner.PipelineMetric>();
				// A metric object is attached only while Information logging is on for
				// PipelineMetric; the finally block logs and detaches it.
				if (metricLogger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
				{
					m_pipeline.Metric = new analysis.runner.PipelineMetric();
				}

				OperationResult result = OperationResult.Ok();
				try
				{
					monitor.ProgressChanged += handleProgressChanged;
					result = RunCore(numSteps, monitor);
				}
				catch (System.Exception ex)
				{
					handleException(ex);
				}
				finally
				{
					metricLogger.LogMetric(m_pipeline.Metric);
					m_pipeline.Metric = null;
					monitor.ProgressChanged -= handleProgressChanged;
				}

				var op = m_pipeline.ActiveOperation;
				// RunNextCore doesn't advance past a failed or canceled operation, so op is that
				// operation. It is reset with a fresh monitor on CancellationToken.None rather
				// than the run's monitor, which may already be canceled.
				if (op != null && (result.IsError || result.Severity == OperationResultSeverity.Canceled))
				{
					RunAsyncResetting?.Invoke(this, EventArgs.Empty);
					var resetMonitor = new ProgressMonitor(CancellationToken.None);
					try
					{
						resetMonitor.ProgressChanged += handleProgressChanged;
						op.Reset(true, false, resetMonitor);
					}
					catch (System.Exception ex)
					{
						handleException(ex);
					}
					finally
					{
						resetMonitor.ProgressChanged -= handleProgressChanged;
					}
				}

				// Reconfigures the whole pipeline whenever the active operation is not left in the
				// Configured state.
				if (m_experiment.Pipeline.ActiveOperation.State != OperationState.Configured)
				{
					m_experiment.Pipeline.ConfigureAll();
				}

				// m_busy is cleared before RunAsyncCompleted so that handlers of that event can
				// start a new request.
				lock (this)
				{
					m_busy = false;
				}

				OnRunAsyncCompleted(false, result);

			}
		}

		/// <summary>
		/// Mirrors DoWork for undo. It also returns early when there is no active operation, always
		/// reconfigures afterwards, and reports Ok even if UndoCore failed.
		/// </summary>
		internal void UndoWork(int numSteps, IProgressMonitor monitor)
		{
			using (var pipelineLock = new calnera.analysis.core.Lock(m_pipeline.SyncRoot))
			{
				if (pipelineLock.Failed || m_pipeline.Count == 0 || m_pipeline.ActiveOperation == null)
				{
					lock (this)
					{
						m_busy = false;
					}
					OnRunAsyncCompleted(true, OperationResult.Ok());
					return;
				}

				try
				{
					monitor.ProgressChanged += handleProgressChanged;
					UndoCore(numSteps, monitor);
				}
				catch (System.Exception ex)
				{
					handleException(ex);
				}
				finally
				{
					monitor.ProgressChanged -= handleProgressChanged;
				}

				m_experiment.Pipeline.ConfigureAll();

				lock (this)
				{
					m_busy = false;
				}

				OnRunAsyncCompleted(true, OperationResult.Ok());

			}
		}

		/// <summary>
		/// Passes the caller's monitor straight to the pipeline reset, so no ProgressChanged events
		/// are raised; completion is reported with isUndo true.
		/// </summary>
		internal void DoResetAll(bool revertChanges, bool saveChanges, IProgressMonitor monitor)
		{
			using (var pipelineLock = new calnera.analysis.core.Lock(m_pipeline.SyncRoot))
			{
				if (pipelineLock.Failed || m_pipeline.Count == 0)
				{
					lock (this)
					{
						m_busy = false;
					}
					OnRunAsyncCompleted(true, OperationResult.Ok());
					return;
				}

				try
				{
					m_pipeline.Reset(revertChanges, saveChanges, monitor);
				}
				catch (System.Exception ex)
				{
					handleException(ex);
				}

				lock (this)
				{
					m_busy = false;
				}

				OnRunAsyncCompleted(true, OperationResult.Ok());
			}
		}

		/// <summary>
		/// Converts the monitor's event into System.ComponentModel progress args carrying
		/// monitor.Percentage and no user state.
		/// </summary>
		private void handleProgressChanged(IProgressMonitor monitor, calnera.ImageAbstraction.ProgressChangedEventArgs args)
		{
			ProgressChanged?.Invoke(this, new System.ComponentModel.ProgressChangedEventArgs(monitor.Percentage, null));
		}

		/// <summary>
		/// Reports the exception message, with its stack trace as details, through the browser's
		/// error handler instead of rethrowing.
		/// </summary>
		private void handleException(System.Exception ex)
		{
			var errorDescription = new ErrorDescription(ex.Message);
			errorDescription.MainInstruction = "Unable to execute command.";
			errorDescription.Details = ex.StackTrace;

			Browser.ErrorHandler.HandleError(errorDescription);
		}

		/// <summary>
		/// Resets operations backwards, starting just before the active one, with one 100-unit
		/// sub-task each. Example: active index 4 and steps 2 reset items 3 and 2 and leave i at 1,
		/// so the finally block sets the active index to 2.
		/// </summary>
		private void UndoCore(int steps, IProgressMonitor monitor)
		{
			if (m_experiment == null)
				return;

			var pipeline = m_experiment.Pipeline;
			if (pipeline == null)
				return;

			int i = pipeline.ActiveOperationIndex - 1;
			// There is nothing to undo when the first operation is active; the index is left
			// unchanged because the try/finally is never reached.
			if (i < 0)
				return;

			monitor.BeginTask("Reverting analysis pipeline", steps * 100);
			try
			{
				for (; steps > 0 && i >= 0; --i, --steps)
				{
					var subMonitor = new SubProgressMonitor(monitor, 100);
					var op = pipeline.Items[i];
					op.Reset(true, false, subMonitor);
				}

				monitor.Done();
			}
			catch (System.Exception ex)
			{
				// A failed reset is logged, not rethrown. If resetting item i throws, i hasn't
				// been decremented yet, so the active index becomes i + 1.
				Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(AsyncPipelineRunner)).Error("Reset operation failed", ex);
			}
			finally
			{
				pipeline.ActiveOperationIndex = i + 1;
			}
		}

		/// <summary>
		/// Runs operations one by one, each with a one-unit sub-monitor, and stops at the first
		/// cancel request or at an error or cancel result.
		/// </summary>
		private OperationResult RunCore(int steps, IProgressMonitor monitor)
		{
			var pipeline = m_experiment.Pipeline;

			if (steps == RunAll)
			{
				steps = pipeline.Count;
			}

			// Run operations sequentially:

			int domainStepsCount = System.Math.Min(steps, pipeline.Count - pipeline.ActiveOperationIndex - 1);

			// The task size caps steps at pipeline.Count - ActiveOperationIndex - 1; for example,
			// 5 operations with active index 1 and RunAll give min(5, 3) = 3 steps.
			monitor.BeginTask(string.Empty, domainStepsCount);

			// do all outstanding steps
			for (int i = 0; i < domainStepsCount; i++)
			{
				if (monitor.IsCanceled)
					return OperationResult.Canceled(); // cancelled
				var subMonitor = new SubProgressMonitor(monitor, 1);

				var result = RunNextCore(subMonitor);
				subMonitor.Done();
				if (result.IsError || result.Severity == OperationResultSeverity.Canceled)
					return result;
			}
			return OperationResult.Ok();
		}

		/// <summary>
		/// Runs the active operation and moves the pipeline to the next one only on success; on
		/// failure or cancellation the same operation stays active.
		/// </summary>
		private OperationResult RunNextCore(IProgressMonitor monitor)
		{
			var op = m_pipeline.ActiveOperation;
			if (op == null)
				return OperationResult.Error("No operation to run.");

			var result = op.Run(monitor, true);
			if (result.IsError || result.Severity == OperationResultSeverity.Canceled)
				return result;

			// activate next operation
			m_pipeline.ActivateNextOperation();
			return OperationResult.Ok();
		}

		private void OnRunAsyncStarted(bool isUndo)
		{
			var handler = RunAsyncStarted;
			if (null != handler)
				handler(this, new RunAsyncEventArgs(isUndo, analysis.core.OperationResult.Ok()));
		}

		private void OnRunAsyncCompleted(bool isUndo, OperationResult result)
		{
			var handler = RunAsyncCompleted;
			if (null != handler)
				handler(this, new RunAsyncEventArgs(isUndo, result));
		}

		/// <summary>
		/// Saves the experiment's pipeline before a run only when one of the operations about to
		/// run, taken from the active index for steps items, has the AggregateFeatures identifier.
		/// </summary>
		private void SavePipeline(int steps)
		{
			var start = m_experiment.Pipeline.ActiveOperationIndex;
			var pipelineHasAggregateFeatures = m_experiment.Pipeline.Items
				.Skip(start)
				.Take((steps == RunAll) ? m_experiment.Pipeline.Items.Count : steps)
				.Any(op => op.OperationDescriptor.Identifier == "calnera.analysis.store.AggregateFeatures");

			if (pipelineHasAggregateFeatures)
				m_experiment.SavePipeline();
		}

		/// <summary>
		/// When the analysis preference is set, resets the site's behaviors to the pipeline's
		/// compatibility settings before the run.
		/// </summary>
		private void UpdateCompatibilty()
		{
			if (analysis.preferences.AnalysisPreferences.Get().PipelineRunnerApplyCompatibilitySettings)
			{
				AnalysisCore.Site.ResetBehaviors(m_pipeline.CompatibilitySettings);
			}
		}
	}
}
