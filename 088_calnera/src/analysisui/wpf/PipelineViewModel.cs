using System.Collections.ObjectModel;
using System.ComponentModel;
using calnera.analysis.core;
using calnera.analysis.ui;
using Vision.Wpf.Controls;

namespace calnera.analysisui.wpf
{
    /// <summary>
    /// Model of the WPF pipeline view: one OperationViewModel per operation of the open
    /// experiment's pipeline, made anew when the experiment switches or the pipeline's list
    /// changes. Preview and shown-result requests of the steps go through the experiment adapter,
    /// so only one step previews and one step shows its result at a time.
    /// </summary>
    internal class PipelineViewModel : PropertyChangedModel, IDisposable
    {
        private Experiment m_experiment;
        private bool m_isDisposed;

        public PipelineViewModel(IExperimentAdapter experimentAdapter)
        {
            ExperimentAdapter = experimentAdapter;
            Operations = new ObservableCollection<OperationViewModel>();
            // One revert for the whole pipeline: it undoes the last executed operation.
            RevertCmd = RelayCommand.Create(() => m_experiment?.PipelineRunner.Undo());
            ExperimentAdapter.ExperimentChanged += OnExperimentChanged;
            OnExperimentChanged(this, EventArgs.Empty);
        }

        public IExperimentAdapter ExperimentAdapter { get; }

        public ObservableCollection<OperationViewModel> Operations { get; }

        public IRelayCommand RevertCmd { get; }

        /// <summary>
        /// Switching a preview on switches off every other step's preview (through the adapter);
        /// switching it off clears the experiment's preview when it was this step.
        /// </summary>
        internal void RequestShowPreview(OperationViewModel operation, bool value)
        {
            if (value)
            {
                foreach (var other in Operations)
                {
                    if (other != operation)
                        other.InternalSetIsPreviewActive(false);
                }
                operation.InternalSetIsPreviewActive(true);
                ExperimentAdapter.SetActivePreviewControl(operation.Adapter);
            }
            else
            {
                operation.InternalSetIsPreviewActive(false);
                if (m_experiment != null && m_experiment.PreviewOperation == operation.Adapter)
                    ExperimentAdapter.SetActivePreviewControl(null);
            }
        }

        /// <summary>
        /// Only a step with a result can show it; the flags follow the experiment's voxel output.
        /// </summary>
        internal void RequestShowResult(OperationViewModel operation, bool value)
        {
            if (value && operation.CanShowResult)
                ExperimentAdapter.ShowVoxelOutput(operation.Adapter);
            UpdateShowResult();
        }

        public void Dispose()
        {
            if (m_isDisposed)
                return;
            m_isDisposed = true;
            ExperimentAdapter.ExperimentChanged -= OnExperimentChanged;
            Detach();
            ClearOperations();
        }

        private void OnExperimentChanged(object sender, EventArgs e)
        {
            Detach();
            m_experiment = ExperimentAdapter.Experiment;
            if (m_experiment != null)
            {
                m_experiment.Pipeline.Changed += OnPipeline_Changed;
                m_experiment.VoxelOutputOperationChanged += OnVoxelOutputOperationChanged;
            }
            RebuildOperations();
        }

        private void Detach()
        {
            if (m_experiment != null)
            {
                m_experiment.Pipeline.Changed -= OnPipeline_Changed;
                m_experiment.VoxelOutputOperationChanged -= OnVoxelOutputOperationChanged;
            }
        }

        private void OnPipeline_Changed(object sender, ListChangedEventArgs e)
        {
            BrowserUI.RunAsync(RebuildOperations);
        }

        private void OnVoxelOutputOperationChanged(object sender, EventArgs e)
        {
            BrowserUI.RunAsync(UpdateShowResult);
        }

        private void RebuildOperations()
        {
            ClearOperations();
            if (m_experiment?.Pipeline == null)
                return;
            foreach (OperationAdapter adapter in m_experiment.Pipeline.Items)
                Operations.Add(OperationViewModel.Create(this, adapter));
            UpdateShowResult();
        }

        private void ClearOperations()
        {
            foreach (var operation in Operations)
                operation.Dispose();
            Operations.Clear();
        }

        private void UpdateShowResult()
        {
            var shown = m_experiment?.VoxelOutputOperation;
            foreach (var operation in Operations)
                operation.InternalSetShowResult(shown != null && operation.Adapter == shown);
        }
    }
}
