using System.ComponentModel;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.jobs;

namespace calnera.analysisui.controls
{
    /// <summary>
    /// One error or warning of an executed operation, as the status strip lists it.
    /// </summary>
    internal class PipelineStatusEntry
    {
        public PipelineStatusEntry(string operationIdentifier, string operationName, string message, bool isError)
        {
            OperationIdentifier = operationIdentifier;
            OperationName = operationName;
            Message = message;
            IsError = isError;
        }

        public string OperationIdentifier { get; }
        public string OperationName { get; }
        public string Message { get; }
        public bool IsError { get; }
    }

    /// <summary>
    /// State of the pipeline status strip: what the runner does (running, stopping, resetting,
    /// reverting), else the results of the executed operations (error, warning, finished) or
    /// ready to run. The runner runs every operation before the last one (the end of the
    /// pipeline) and leaves the next one active, so the step text is the active operation's
    /// index out of the operations before the last.
    /// </summary>
    internal class PipelineStatusModel : IDisposable
    {
        private readonly IExperimentAdapter m_experimentAdapter;
        private Experiment m_experiment;
        private PipelineStatus? m_runnerStatus;
        private List<PipelineStatusEntry> m_details = new List<PipelineStatusEntry>();

        public PipelineStatusModel(IExperimentAdapter experimentAdapter)
        {
            m_experimentAdapter = experimentAdapter;
            m_experimentAdapter.ExperimentChanged += OnExperimentChanged;
            OnExperimentChanged(this, EventArgs.Empty);
        }

        public event EventHandler UpdateUIRequested;
        public event EventHandler ProgressChanged;

        public Experiment Experiment => m_experiment;

        public PipelineStatus Status { get; private set; } = PipelineStatus.ReadyToRun;

        public string StatusText { get; private set; }

        /// <summary>Null hides the step label (no pipeline).</summary>
        public string StepText { get; private set; }

        public int Progress { get; private set; }

        public IEnumerable<PipelineStatusEntry> Details => m_details;

        public void Dispose()
        {
            Detach();
            m_experimentAdapter.ExperimentChanged -= OnExperimentChanged;
        }

        private void OnExperimentChanged(object sender, EventArgs e)
        {
            Detach();
            m_experiment = m_experimentAdapter.Experiment;
            m_runnerStatus = null;
            if (m_experiment != null)
            {
                m_experiment.Pipeline.ActiveOperationChanged += OnPipeline_Changed;
                m_experiment.Pipeline.Changed += OnPipeline_ListChanged;
                var runner = m_experiment.PipelineRunner;
                runner.RunAsyncStarted += OnRunner_Started;
                runner.RunAsyncCompleted += OnRunner_Completed;
                runner.RunAsyncResetting += OnRunner_Resetting;
                runner.CancellationRequested += OnRunner_CancellationRequested;
                runner.ProgressChanged += OnRunner_ProgressChanged;
            }
            Update();
        }

        private void Detach()
        {
            if (m_experiment == null)
                return;
            m_experiment.Pipeline.ActiveOperationChanged -= OnPipeline_Changed;
            m_experiment.Pipeline.Changed -= OnPipeline_ListChanged;
            var runner = m_experiment.PipelineRunner;
            runner.RunAsyncStarted -= OnRunner_Started;
            runner.RunAsyncCompleted -= OnRunner_Completed;
            runner.RunAsyncResetting -= OnRunner_Resetting;
            runner.CancellationRequested -= OnRunner_CancellationRequested;
            runner.ProgressChanged -= OnRunner_ProgressChanged;
            m_experiment = null;
        }

        private void OnPipeline_Changed(object sender, EventArgs e) => Update();

        private void OnPipeline_ListChanged(object sender, ListChangedEventArgs e) => Update();

        private void OnRunner_Started(object sender, RunAsyncEventArgs e)
        {
            m_runnerStatus = e.IsUndo ? PipelineStatus.Reverting : PipelineStatus.Running;
            Progress = 0;
            Update();
        }

        private void OnRunner_Completed(object sender, RunAsyncEventArgs e)
        {
            m_runnerStatus = null;
            Progress = 0;
            Update();
        }

        private void OnRunner_Resetting(object sender, EventArgs e)
        {
            m_runnerStatus = PipelineStatus.Resetting;
            Update();
        }

        private void OnRunner_CancellationRequested(object sender, EventArgs e)
        {
            if (m_runnerStatus == PipelineStatus.Running)
            {
                m_runnerStatus = PipelineStatus.Stopping;
                Update();
            }
        }

        private void OnRunner_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The bar runs from 0 to 100.
            Progress = Math.Max(0, Math.Min(100, e.ProgressPercentage));
            ProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Update()
        {
            var pipeline = m_experiment?.Pipeline;
            var details = new List<PipelineStatusEntry>();
            int steps = pipeline != null ? Math.Max(pipeline.Count - 1, 0) : 0;
            int done = pipeline != null ? Math.Max(pipeline.ActiveOperationIndex, 0) : 0;
            if (pipeline != null)
            {
                foreach (OperationAdapter adapter in pipeline.Items)
                {
                    var result = adapter.LastResult;
                    if (result != null && (result.IsError || result.HasWarning))
                        details.Add(new PipelineStatusEntry(adapter.Identifier, adapter.Name, result.Message, result.IsError));
                }
            }
            m_details = details;

            if (m_runnerStatus.HasValue)
                Status = m_runnerStatus.Value;
            else if (details.Any(d => d.IsError))
                Status = PipelineStatus.Error;
            else if (details.Count > 0)
                Status = PipelineStatus.Warning;
            else if (steps > 0 && done == steps)
                Status = PipelineStatus.Finished;
            else
                Status = PipelineStatus.ReadyToRun;

            switch (Status)
            {
                case PipelineStatus.Running: StatusText = "Running..."; break;
                case PipelineStatus.Stopping: StatusText = "Stopping..."; break;
                case PipelineStatus.Resetting: StatusText = "Resetting..."; break;
                case PipelineStatus.Reverting: StatusText = "Reverting..."; break;
                case PipelineStatus.Error:
                    StatusText = details.Count(d => d.IsError) == 1 ? "1 error" : details.Count(d => d.IsError) + " errors";
                    break;
                case PipelineStatus.Warning:
                    StatusText = details.Count == 1 ? "1 warning" : details.Count + " warnings";
                    break;
                case PipelineStatus.Finished: StatusText = "Finished"; break;
                default: StatusText = "Ready to run"; break;
            }
            StepText = pipeline != null ? done + "/" + steps : null;
            UpdateUIRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
