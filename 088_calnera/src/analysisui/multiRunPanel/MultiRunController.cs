using System.Collections.Generic;
using System.Linq;
using calnera.analysisui.actions;
using calnera.analysisui.documents;
using calnera.analysisui.viewpanel;
using calnera.browser;
using calnera.ImageAbstraction;
using Vision.Wpf.Controls;

namespace calnera.analysisui.multiRunPanel
{
    /// <summary>
    /// Runs the pipeline of the document's multi-run configuration over the selected wells and
    /// fields (one MultiRunRunner item per image set) and keeps the well plate view model up to
    /// date with the runner's progress, results and notifications. Serves the panel's commands.
    /// </summary>
    internal class MultiRunController : IMultiRunCommandSite, IDisposable
    {
        private readonly MultiRunRunner m_runner = new MultiRunRunner();
        private readonly UniqueLabelCreator m_labelCreator = new UniqueLabelCreator();
        private Dictionary<string, WellFieldPair> m_fields = new Dictionary<string, WellFieldPair>();
        private ViewerContext m_viewerContext;
        private Document m_document;
        private MultiRunConfig m_config;
        private PipelineDescriptor m_pipeline;

        public MultiRunController()
        {
            RunCommand = RelayCommand.Create(Run_Execute, () => m_pipeline != null && m_fields.Count > 0 && !IsRunning);
            StopCommand = RelayCommand.Create(() => m_runner.CancelJobAndStop(), () => IsRunning);
            CloseCommand = RelayCommand.Create(() => Close(MultiRunCloseReason.Unkown));
            HomeCommand = RelayCommand.Create(() => Close(MultiRunCloseReason.GoToHome));
            GoToPipelineCommand = RelayCommand.Create(() => Close(MultiRunCloseReason.GoToPipeline));
            // The wells are chosen on the pipeline's multi-run button: going back to the pipeline.
            SelectWellsCommand = RelayCommand.Create(() => Close(MultiRunCloseReason.GoToPipeline));
            ExpandAllCommand = RelayCommand.Create(() => SetCollapsed(false));
            CollapseAllCommand = RelayCommand.Create(() => SetCollapsed(true));
            ExportPipelineCommand = RelayCommand.Create(() => PipelineActions.Export(m_document, m_pipeline), () => m_pipeline != null);
            PreferencesCommand = RelayCommand.Create(() => BrowserUI.PreferencePageRegistry.ShowPreferencesDialog("Analysis"));
            HelpCommand = RelayCommand.Create(MultiRunPanel.ShowHelp);
            GoToFieldCommand = RelayCommand.Create<FieldViewModel>(GoToField_Execute);
            MultiRunVM = new MultiRunViewModel(this);

            m_runner.PipelineRunStarted += OnRunner_PipelineRunStarted;
            m_runner.ProgressChanged += OnRunner_ProgressChanged;
            m_runner.PipelineRunFinished += OnRunner_PipelineRunFinished;
            m_runner.MultiRunFinished += OnRunner_MultiRunFinished;
        }

        public MultiRunViewModel MultiRunVM { get; }

        public MultiRunCloseReason CloseReason { get; set; }

        public IRelayCommand CloseCommand { get; }
        public IRelayCommand RunCommand { get; }
        public IRelayCommand StopCommand { get; }
        public IRelayCommand HomeCommand { get; }
        public IRelayCommand ExpandAllCommand { get; }
        public IRelayCommand CollapseAllCommand { get; }
        public IRelayCommand GoToPipelineCommand { get; }
        public IRelayCommand SelectWellsCommand { get; }
        public IRelayCommand ExportPipelineCommand { get; }
        public IRelayCommand PreferencesCommand { get; }
        public IRelayCommand HelpCommand { get; }
        public IRelayCommand GoToFieldCommand { get; }

        private bool IsRunning => m_runner.RunnerState == RunnerState.Running || m_runner.RunnerState == RunnerState.Stopping;

        /// <summary>
        /// The viewer of the multi-run; the document's multi-run configuration (its pipeline and
        /// image sets) is read when the viewer shows another document.
        /// </summary>
        public ViewerContext ViewerContext
        {
            get => m_viewerContext;
            set
            {
                m_viewerContext = value;
                Document document = value?.getDocument();
                if (document != null && document != m_document)
                    Load(document);
            }
        }

        /// <summary>
        /// A running multi-run is stopped only when the user agrees; false keeps the panel open.
        /// </summary>
        public bool CheckCloseInformUser()
        {
            if (!IsRunning)
                return true;
            var answer = System.Windows.Forms.MessageBox.Show("The multi-run analysis is still running. Stop it?", "Multi-run",
                System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
            if (answer != System.Windows.Forms.DialogResult.Yes)
                return false;
            m_runner.CancelJobAndStop();
            return true;
        }

        public void Dispose()
        {
            m_runner.PipelineRunStarted -= OnRunner_PipelineRunStarted;
            m_runner.ProgressChanged -= OnRunner_ProgressChanged;
            m_runner.PipelineRunFinished -= OnRunner_PipelineRunFinished;
            m_runner.MultiRunFinished -= OnRunner_MultiRunFinished;
            m_runner.CancelJobAndStop();
        }

        private void Load(Document document)
        {
            m_document = document;
            m_config = MultiRunConfig.GetMultiRunConfig(document);
            m_pipeline = m_config == null ? null : DocumentPipelines.GetDocumentPipelines(document).FirstOrDefault(p => p.PipelineId == m_config.PipelineId);
            IWellPlateDescriptor wellPlate = document.ImageContainer?.WellPlate;
            if (m_config == null || wellPlate == null)
            {
                m_fields = new Dictionary<string, WellFieldPair>();
                MultiRunVM.WellPlateVM = new WellPlateViewModel();
            }
            else
            {
                var (plate, fields) = new WellPlateViewModelFactory().CreateWellPlateViewModel(wellPlate, m_config.SelectedImageSetIds, GoToFieldCommand);
                m_fields = fields;
                MultiRunVM.WellPlateVM = plate;
            }
            UpdateCommands();
        }

        private void Run_Execute()
        {
            if (m_pipeline == null || m_document == null)
                return;
            m_labelCreator.Reset();
            var tag = new MultiRunStoreObjectTag().GetCreateTag(m_document, m_pipeline);
            var items = new List<MultiRunnerItem>();
            foreach (var pair in m_fields)
            {
                pair.Value.Field.State = MultiRunItemState.Queued;
                pair.Value.Field.Progress = 0;
                items.Add(new MultiRunnerItem(pair.Key, m_labelCreator.CreateUniqueLabel(pair.Value.WellFieldLabel), tag));
            }
            UpdateParents();
            m_runner.StartMultiRun(items, m_document, m_pipeline);
            UpdateCommands();
        }

        private void OnRunner_PipelineRunStarted(object sender, PipelineRunStartedArgs e)
        {
            BrowserUI.RunAsync(() =>
            {
                if (m_fields.TryGetValue(e.MultiRunItem.ImageId, out var pair))
                    pair.Field.State = MultiRunItemState.Running;
                UpdateParents();
                UpdateCommands();
            });
        }

        private void OnRunner_ProgressChanged(object sender, ProgressChangedArgs e)
        {
            BrowserUI.RunAsync(() =>
            {
                if (!m_fields.TryGetValue(e.MultiRunItem.ImageId, out var pair))
                    return;
                pair.Field.Progress = e.ProgressInPercentage;
                pair.Field.ActiveOperationName = e.ActiveOperationName;
                pair.Field.ActiveOperationIndex = e.CurrentOperationSteps;
                pair.Field.TotalOperationCount = e.TotalOperationSteps;
            });
        }

        private void OnRunner_PipelineRunFinished(object sender, PipelineRunFinishedArgs e)
        {
            BrowserUI.RunAsync(() =>
            {
                if (!m_fields.TryGetValue(e.MultiRunItem.ImageId, out var pair))
                    return;
                foreach (var warning in e.Warnings)
                    pair.Field.AddNotification(NotificationFactory.CreateWarning(warning, pair.WellFieldLabel));
                foreach (var error in e.Errors)
                    pair.Field.AddNotification(NotificationFactory.CreateError(error, pair.WellFieldLabel));
                pair.Field.RunTime = e.RunTime;
                pair.Field.Progress = 100;
                pair.Field.State = e.JobResult == calnera.browser.jobs.JobResult.Success && !e.Errors.Any() ? MultiRunItemState.Completed : MultiRunItemState.Failed;
                UpdateParents();
            });
        }

        private void OnRunner_MultiRunFinished(object sender, MultiRunFinishedArgs e)
        {
            BrowserUI.RunAsync(() =>
            {
                // A cancelled run leaves its queued fields without a result.
                if (e.IsCanceled)
                {
                    foreach (var pair in m_fields.Values.Where(p => p.Field.State == MultiRunItemState.Queued || p.Field.State == MultiRunItemState.Running))
                        pair.Field.State = MultiRunItemState.None;
                }
                UpdateParents();
                UpdateCommands();
            });
        }

        /// <summary>
        /// A well is running while one of its fields runs, failed when one failed and completed
        /// when all completed; the plate follows its wells the same way.
        /// </summary>
        private void UpdateParents()
        {
            var plate = MultiRunVM.WellPlateVM;
            foreach (var well in plate.Wells)
                well.State = Combine(well.Fields.Select(f => f.State));
            plate.State = Combine(plate.Wells.Select(w => w.State));
        }

        private static MultiRunItemState Combine(IEnumerable<MultiRunItemState> states)
        {
            var all = states.ToList();
            if (all.Count == 0)
                return MultiRunItemState.None;
            if (all.Contains(MultiRunItemState.Running))
                return MultiRunItemState.Running;
            if (all.All(s => s == MultiRunItemState.Completed))
                return MultiRunItemState.Completed;
            if (all.All(s => s == MultiRunItemState.Queued))
                return MultiRunItemState.Queued;
            if (all.All(s => s == MultiRunItemState.Failed))
                return MultiRunItemState.Failed;
            if (all.Any(s => s == MultiRunItemState.Completed || s == MultiRunItemState.Failed))
                return MultiRunItemState.PartiallyCompleted;
            return MultiRunItemState.None;
        }

        private void UpdateCommands()
        {
            RunCommand.SetCanExecute(m_pipeline != null && m_fields.Count > 0 && !IsRunning);
            StopCommand.SetCanExecute(IsRunning);
        }

        private void SetCollapsed(bool collapsed)
        {
            foreach (var well in MultiRunVM.WellPlateVM.Wells)
                well.IsCollapsed = collapsed;
        }

        private void GoToField_Execute(FieldViewModel field)
        {
            IImage5D image = field == null ? null : m_document?.ImageContainer?.GetImage(field.ImageId);
            if (image != null && m_viewerContext != null)
                m_viewerContext.getStackViewModel().setScope(image);
        }

        /// <summary>
        /// Closes the multi-run panel; going home or to the pipeline shows the analysis panel
        /// again, on the multi-run's pipeline for the latter.
        /// </summary>
        private void Close(MultiRunCloseReason reason)
        {
            var viewerContext = m_viewerContext;
            if (viewerContext == null)
                return;
            CloseReason = reason;
            if (!BrowserUI.ViewerManager.HideViewPanel(viewerContext, MultiRunViewPanelDescriptor.MULTIRUNPANEL_ID))
                return;
            if (reason == MultiRunCloseReason.Unkown)
                return;
            var panel = BrowserUI.ViewerManager.ShowViewPanel(viewerContext, AnalysisViewPanelDescriptor.VIEWPANEL_ID) as calnera.analysis.ui.IExperimentAdapter;
            if (reason == MultiRunCloseReason.GoToPipeline && panel != null && m_pipeline != null)
                panel.OpenPipeline(m_pipeline);
        }
    }
}
