/*
 * Provides the pipeline toolbar: undo and run-next split buttons, run-all, stop and multi-run
 * buttons, a hosted WPF hint, and right-aligned expand and collapse buttons. The constructor
 * builds the items in display order and listens to the experiment adapter. HandleExperimentChanged
 * then moves the pipeline and runner event subscriptions to whichever experiment the adapter
 * currently holds. The run and undo clicks, pipeline changes and runner events all lead into
 * UpdateButtonState, which derives enabled and visible states from the active operation index, the
 * operation count and whether the runner is busy. When a forward run completes, ShowObjectsDialog
 * inspects the executed operations and opens result windows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Integration;
using BrowserControls;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui;
// using calnera.analysisui.objectSelection; (no such namespace; nothing of it is used here)
// using calnera.analysisui.dataanalysis; (no such namespace; nothing of it is used here)
using calnera.analysisui.dialogs;
using calnera.analysisui.documents;
// using calnera.analysisui.operations; (no such namespace; nothing of it is used here)
using calnera.analysisui.preferences;
using calnera.analysisui.multiRunPanel;
using calnera.browser;
using calnera.objectstore.features;
using calnera.ImageAbstraction;
// using analysisui; (no such namespace; nothing of it is used here)
using calnera.analysisui.Resources;
using calnera.analysisui.wpf;

using WindowsPoint = System.Windows.Point;
using System.Windows;
// using calnera.ImageCore.License; (no such namespace; nothing of it is used here)
// using calnera.objectstore.ui.actions; (no such namespace; nothing of it is used here)
using calnera.analysisui.actions;
using calnera.analysisoperations.aggregatefeatures;
// using calnera.Units; (no such namespace; nothing of it is used here)
using BrowserUI = calnera.BrowserUI;

using calnera.analysisui.jobs;

namespace calnera.analysisui.controls
{
    /// <summary>
    /// The toolbar mirrors one experiment at a time, held in m_experiment. That field is null until
    /// the adapter's first ExperimentChanged, and until then UpdateButtonState keeps the whole
    /// strip disabled.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Generic")]
    internal class PipelineButtonPanel : BrowserToolStrip
    {
        /// <summary>
        /// This is read once in the constructor, and DisplayMultiRunButton hides the multi-run
        /// button whenever it is false, so this instance does not pick up a license gained later.
        /// </summary>
        private bool m_batchLicensePresent = false;

        private ToolStripButton m_runAllButton;
        private ToolStripSplitButton m_runNextButton;
        private ToolStripSplitButton m_undoButton;
        private ToolStripButton m_stopButton;
        private ToolStripButton m_multiRunButton;

        /// <summary>
        /// Hosts the WPF MultiRunHint inside the strip. Its hint is shown or hidden together with
        /// the multi-run button.
        /// </summary>
        private ToolStripControlHost m_hintControlHost;
        private MultiRunHint m_hintControl;

        /// <summary>
        /// The experiment whose pipeline and runner events are currently subscribed. It is replaced
        /// only in HandleExperimentChanged, which also moves the subscriptions.
        /// </summary>
        private calnera.analysis.ui.Experiment m_experiment;
        private calnera.analysis.ui.IExperimentAdapter m_experimentAdapter;

        public PipelineButtonPanel(calnera.analysis.ui.IExperimentAdapter experimentAdapter)
            : base()
        {
            Name = "PipelineButtonPanel";
            Renderer = new PlainColorToolStripRenderer();
            m_batchLicensePresent = imagecore.license.LicenseHelper.TryValidateFeature(LicenseManager.Module.BatchAnalysis);
            m_experimentAdapter = experimentAdapter;

            this.BackColor = System.Drawing.SystemColors.Control;
            GripStyle = ToolStripGripStyle.Hidden;
            Padding = new Padding(1, 0, 1, 0);

            // The Create helpers append to Items in call order, so these calls fix the
            // left-to-right order: undo, run next, run all, stop, multi-run, then the hint.
            m_undoButton = CreateSplitButton(calnera.analysisui.Properties.Resources.ControlBack, ResourceStrings.PipelineButton_RevertLastOperation_ToolTip);
            m_runNextButton = CreateSplitButton(calnera.analysisui.Properties.Resources.ControlNext, ResourceStrings.PipelineButton_RunNextOperation_ToolTip);

            m_runAllButton = CreateButton(calnera.analysisui.Properties.Resources.ControlPlay, ResourceStrings.PipelineButton_Run_ToolTip);
            m_stopButton = CreateButton(calnera.analysisui.Properties.Resources.ControlStop, ResourceStrings.PipelineButton_Stop_ToolTip);
            // The extra 20-pixel left margin is added on top of the button's default margin and
            // separates multi-run from the run controls.
            m_multiRunButton = CreateButton(calnera.analysisui.Properties.Resources.ControlMultiRun, ResourceStrings.PipelineButton_MultiRun_ToolTip, new Padding(20, 0, 0, 0));

            m_hintControl = new MultiRunHint();
            m_hintControlHost = CreateWpfToolStripControl(m_hintControl);

            // The split buttons clear and rebuild their drop-down lists each time they open, so
            // the entries match the active operation index at that moment.
            m_undoButton.DropDownOpening += HandleUndoDropDownOpening;
            m_runNextButton.DropDownOpening += HandleRunNextDropDownOpening;

            m_runAllButton.Click += HandleRunAllClick;
            m_runNextButton.ButtonClick += HandleRunNextClick;
            m_undoButton.ButtonClick += HandleUndoClick;
            m_stopButton.Click += HandleStopClick;
            m_multiRunButton.Click += HandleMultiRunClick;

            // Expand and collapse are only forwarded to the adapter and never touch the run state.
            var expandAllButton = CreateButton(calnera.analysisui.Resources.OperationPartResources.expand_16, "Expand all pipeline operations");
            var collapseAllButton = CreateButton(calnera.analysisui.Resources.OperationPartResources.collapse_16, "Collapse all pipeline operations");
            collapseAllButton.Alignment = ToolStripItemAlignment.Right;
            expandAllButton.Alignment = ToolStripItemAlignment.Right;
            collapseAllButton.Click += HandleCollapseAllButton_Click;
            expandAllButton.Click += HandleExpandAllButton_Click;

            // The subscription comes before the first UpdateButtonState call. With no experiment
            // yet, that call disables the whole strip.
            experimentAdapter.ExperimentChanged += HandleExperimentChanged;
            UpdateButtonState();
        }

        /// <summary>
        /// Reverts the most recent executed operation through the runner, then refreshes the
        /// buttons. The document check matches the one in the run handlers.
        /// </summary>
        protected void HandleUndoClick(object sender, EventArgs e)
        {
            if (m_experiment.SourceDocument == null)
            {
                System.Windows.Forms.MessageBox.Show("A document is required to run an analysis.");
                return;
            }

            // Make sure that any props panel edits are comitted to the pipeline before running it
            GetContainerControl().ActiveControl = null;
            m_experiment.PipelineRunner.Undo();
            UpdateButtonState();
        }

        /// <summary>
        /// RunNextAsync is not awaited. The refresh right after it, together with the later
        /// RunAsyncStarted and RunAsyncCompleted handlers, keeps the strip in step with the run.
        /// </summary>
        protected void HandleRunNextClick(object sender, EventArgs e)
        {
            if (m_experiment.SourceDocument == null)
            {
                System.Windows.Forms.MessageBox.Show("A document is required to run an analysis.");
                return;
            }

            // Make sure that any props panel edits are comitted to the pipeline before running it
            GetContainerControl().ActiveControl = null;
            m_experiment.PipelineRunner.RunNextAsync();
            UpdateButtonState();
        }

        /// <summary>
        /// Runs the remaining pipeline after at most one storage warning, with the voxel warning
        /// checked first. A pipeline with voxel operations, no voxel storage and no segmenter gets
        /// the voxel warning, while one with a segmenter but no store operation gets the segment
        /// warning. Each warning is skipped when its preference is off.
        /// </summary>
        protected void HandleRunAllClick(object sender, EventArgs e)
        {
            if (m_experiment.SourceDocument == null)
            {
                System.Windows.Forms.MessageBox.Show("A document is required to run an analysis.");
                return;
            }

            var results = PipelineValidation.ValidatePipeline(m_experiment.Pipeline);

            if (AnalysisUIPreferences.ShowMissingVoxelStorageWarning &&
                results.HasVoxelOperations && !results.StoresVoxelResult && !results.HasSegmenter)
            {
                using var dlg = new WarningWithReminderDialog
                {
                    VoxelWarning = true,
                    ShowAgain = AnalysisUIPreferences.ShowMissingVoxelStorageWarning
                };

                var result = dlg.ShowDialog(this);
                // The reminder checkbox state is written back whichever button closed the dialog,
                // so turning the reminder off sticks even when the run is cancelled. Only Cancel
                // stops the run.
                AnalysisUIPreferences.ShowMissingVoxelStorageWarning = dlg.ShowAgain;

                if (result == DialogResult.Cancel)
                {
                    return;
                }
            }
            else if (AnalysisUIPreferences.ShowMissingSegmentStorageWarning &&
                     results.HasSegmenter && !results.HasStoreOperation)
            {
                using var dlg = new WarningWithReminderDialog
                {
                    VoxelWarning = false,
                    ShowAgain = AnalysisUIPreferences.ShowMissingSegmentStorageWarning
                };

                var result = dlg.ShowDialog(this);
                AnalysisUIPreferences.ShowMissingSegmentStorageWarning = dlg.ShowAgain;

                if (result == DialogResult.Cancel)
                {
                    return;
                }
            }

            // Make sure that any props panel edits are comitted to the pipeline before running it
            GetContainerControl().ActiveControl = null;
            m_experiment.PipelineRunner.RunAsync(-1);
            UpdateButtonState();
        }

        /// <summary>
        /// Stop is disabled at once so it cannot be pressed again while cancellation is pending.
        /// UpdateButtonState enables it again only while the runner reports busy.
        /// </summary>
        protected void HandleStopClick(object sender, EventArgs e)
        {
            m_stopButton.Enabled = false;
            m_experiment.PipelineRunner.CancelAsync();
        }

        /// <summary>
        /// Starts a multi-run. Every operation must accept its multi-run configuration, then the
        /// user picks wells, fields and an image type. The analysis UI is closed to obtain the
        /// pipeline descriptor, and the choice is stored on the document before the multi-run view
        /// panel opens. A missing document, pipeline set or viewer context ends the handler without
        /// a message.
        /// </summary>
        private void HandleMultiRunClick(object sender, EventArgs e)
        {
            var doc = m_experimentAdapter.MainDocument;
            var pipelines = DocumentPipelines.GetInstance(doc);
            var viewerContext = m_experimentAdapter.ExperimentViewerContext;

            if (doc == null || pipelines == null || viewerContext == null)
            {
                return;
            }

            // Ensures that multi-run is configured for all operations
            if (!m_experimentAdapter.Experiment.Pipeline.ConfigureAll())
            {
                System.Windows.MessageBox.Show(
                    ResourceStrings.AnalysisPipelinePanel_OpenMultiRunButton_ErrorMessage,
                    ResourceStrings.MultiRunPanel_MessageBox_Header, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var dialogModelFactory = new WellSelectionDialogModelFactory();
            var wellDialogModel = dialogModelFactory.Create(doc, m_experiment.SourceScopeId);
            wellDialogModel.PipelineName = m_experiment.PipelineDescriptor.Name;
            var wellSelectionA = new WellSelectionDialog { DataContext = wellDialogModel };

            // Only a dialog result of true continues; false or null ends the handler with nothing
            // stored.
            if (wellSelectionA.ShowDialog(true) is true)
            {
                // At least one well and at least one field are both required; otherwise an error
                // box is shown and no configuration is written.
                if (
                    wellDialogModel.SelectedWells.Any() &&
                    wellDialogModel.SelectedFields.Any()
                )
                {
                    calnera.analysisui.documents.PipelineDescriptor pd;
                    // Closing the analysis UI can be refused or yield no descriptor. In either
                    // case no multi-run configuration is written and the panel is not opened.
                    if (!m_experimentAdapter.CloseAnalysisUI(calnera.analysis.ui.AnalysisCloseReason.AnalysisUI, out pd) || pd == null)
                    {
                        return;
                    }
                    // The stored configuration takes its pipeline id from the descriptor returned
                    // by the close, not from the current experiment.
                    MultiRunConfig.SetMultiRunConfig(doc, new MultiRunConfig(wellDialogModel.GetSelectedImageSetIds(), pd.PipelineId, wellDialogModel.SelectedImageType));
                    BrowserUI.ViewerManager.ShowViewPanel(viewerContext, MultiRunViewPanelDescriptor.MULTIRUNPANEL_ID);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(ResourceStrings.WellSelectionDialog_NoValidSelectionWarning,
                        ResourceStrings.WellSelectionDialog_NoValidSelectionHeader, MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
        }

        private void HandleExpandAllButton_Click(object sender, EventArgs e)
        {
            m_experimentAdapter.SetCollapsed(false);
        }

        private void HandleCollapseAllButton_Click(object sender, EventArgs e)
        {
            m_experimentAdapter.SetCollapsed(true);
        }

        /// <summary>
        /// Lists executed operations from the one just before the active index down to index 0,
        /// nearest first. With ActiveOperationIndex 3 the entries are for 2, 1 and 0; with 0 the
        /// list is empty. The true argument marks the entries as undo items.
        /// </summary>
        private void HandleUndoDropDownOpening(object sender, EventArgs e)
        {
            m_undoButton.DropDownItems.Clear();

            for (int i = m_experiment.Pipeline.ActiveOperationIndex - 1; i >= 0; i--)
            {
                m_undoButton.DropDownItems.Add(new UndoRedoToolStripItem(m_experiment, i, true));
            }
        }

        /// <summary>
        /// Lists operations from the active index up to Count - 2, leaving out the last operation,
        /// which matches the Count - 1 limit in UpdateButtonState. With Count 6 and
        /// ActiveOperationIndex 2, the entries are 2, 3 and 4.
        /// </summary>
        private void HandleRunNextDropDownOpening(object sender, EventArgs e)
        {
            m_runNextButton.DropDownItems.Clear();

            int lastExecuted = m_experiment.Pipeline.ActiveOperationIndex;
            for (int i = m_experiment.Pipeline.Count - 1, j = lastExecuted; j < i; j++)
            {
                m_runNextButton.DropDownItems.Add(new UndoRedoToolStripItem(m_experiment, j, false));
            }
        }

        /// <summary>
        /// Moves the event subscriptions from the previous experiment to the adapter's current one.
        /// The early return for the same instance keeps the handlers from being subscribed twice,
        /// and unsubscribing first stops an old experiment from driving this panel. A null new
        /// experiment leaves nothing subscribed, and the refresh then disables the strip.
        /// </summary>
        private void HandleExperimentChanged(object sender, EventArgs e)
        {
            if (m_experiment == m_experimentAdapter.Experiment)
            {
                return;
            }

            if (m_experiment != null)
            {
                m_experiment.Pipeline.Changed -= OnPipelineChanged;
                m_experiment.Pipeline.ActiveOperationChanged -= OnActiveOperationChanged;

                m_experiment.PipelineRunner.RunAsyncStarted -= OnRunAsyncStarted;
                m_experiment.PipelineRunner.RunAsyncCompleted -= OnRunAsyncCompleted;
            }

            m_experiment = m_experimentAdapter.Experiment;

            if (m_experiment != null)
            {
                m_experiment.Pipeline.Changed += OnPipelineChanged;
                m_experiment.Pipeline.ActiveOperationChanged += OnActiveOperationChanged;
                
                m_experiment.PipelineRunner.RunAsyncStarted += OnRunAsyncStarted;
                m_experiment.PipelineRunner.RunAsyncCompleted += OnRunAsyncCompleted;
            }

            UpdateButtonState();
        }

        /// <summary>
        /// All control changes are marshalled through BrowserUI.RunUI before any control is
        /// touched.
        /// </summary>
        private void UpdateButtonState()
        {
          BrowserUI.RunUI(() =>
          {
            // Multi-run visibility and the hint are set before the experiment check, so they stay
            // current even while the strip is disabled. Visibility.Hidden keeps the hint's layout
            // space, unlike Collapsed.
            var displayMultiRunButton = DisplayMultiRunButton();
            m_multiRunButton.Visible = displayMultiRunButton;
            if (displayMultiRunButton)
            {
                m_hintControl.Hint.Visibility = Visibility.Visible;
            }
            else
            {
                m_hintControl.Hint.Visibility = Visibility.Hidden;
            }

            if (m_experiment == null || m_experiment.SourceDocument == null)
            {
                Enabled = false;
                return;
            }

            Enabled = true;

            // While the runner is busy, Stop is the only usable button.
            if (m_experiment.PipelineRunner.IsBusy)
            {
                m_undoButton.Enabled = false;
                m_runNextButton.Enabled = false;
                m_runAllButton.Enabled = false;
                m_stopButton.Enabled = true;
                m_multiRunButton.Enabled = false;
            }
            else
            {
                // Otherwise the buttons follow the active index: undo needs at least one executed
                // operation, and both run buttons need the index below Count - 1. With Count 5,
                // index 0 enables everything except undo, and index 4 disables both run buttons.
                int index = m_experiment.Pipeline.ActiveOperationIndex;

                m_undoButton.Enabled = index > 0;
                m_runNextButton.Enabled = index < m_experiment.Pipeline.Count - 1;
                m_runAllButton.Enabled = index < m_experiment.Pipeline.Count - 1;
                m_stopButton.Enabled = false;
                m_multiRunButton.Enabled = true;
            }
          });
        }

        /// <summary>
        /// Multi-run is offered only with the batch license and a main document whose image
        /// container has a well plate with at least one well. A null anywhere along that chain
        /// hides the button.
        /// </summary>
        private bool DisplayMultiRunButton()
        {
            if (!m_batchLicensePresent)
            {
                return false;
            }

            var wellPlate = m_experimentAdapter.MainDocument?.ImageContainer?.WellPlate;
            if (wellPlate == null || wellPlate.Wells.Count() == 0)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Opens result views after a forward run. It inspects operations 1 to ActiveOperationIndex
        /// - 1, skipping index 0, and collects the highest primary output storage type, whether any
        /// output carries tracks, whether an aggregation operation ran, and all feature ids.
        /// Nothing happens when there is no experiment, no pipeline or an active index of 0.
        /// </summary>
        private void ShowObjectsDialog()
        {
            if (m_experimentAdapter == null || m_experimentAdapter.Experiment == null)
            {
                return;
            }

            Pipeline pipeline = m_experimentAdapter.Experiment.Pipeline;

            if (pipeline == null)
            {
                return;
            }

            int activeOp = pipeline.ActiveOperationIndex;
            if (activeOp == 0)
            {
                return;
            }

            var featureIds = new List<string>();
            bool hasTracking = false;
            bool hasAggregation = false;
            // Tracking counts only when a tag's object types equal exactly this one-element
            // sequence; a tag listing Track together with other types does not match.
            var trackOutput = new[] { calnera.objectstore.ObjectTypes.Track };

            StorageType highestStorageType = StorageType.Undefined;

            for (int i = 1; i < activeOp; i++)
            {
                OperationAdapter adapter = pipeline[i];
                if (adapter != null)
                {
                    if (adapter.HasOutputStorages)
                    {
                        // Storage types are compared by enum order, so the highest one among
                        // operations with output storages is kept.
                        var primaryStorageType = adapter.Operation.GetPrimaryOutputPort().StorageType;

                        if (primaryStorageType > highestStorageType)
                        {
                            highestStorageType = primaryStorageType;
                        }

                        hasTracking |= adapter.Operation.GetPrimaryOutputPort().Extent.ObjectTags.Any(tag => tag.ObjectTypes.SequenceEqual(trackOutput));
                    }

                    if (adapter.Operation is IFeatureProviderOperation fp)
                    {
                        featureIds.AddRange(fp.GetFeatureIds());
                    }

                    if (adapter.Operation is AggregateFeaturesOperation afo)
                    {
                        hasAggregation = true;
                    }
                }
            }

            // A window opens only when the highest storage is Voxel. The first enabled option is
            // taken, in this order: aggregation window, track editor, analysis properties. Each
            // option depends on both the detected content and its preference.
            if (highestStorageType == StorageType.Voxel)
            {
                if (hasAggregation && AnalysisUIPreferences.OpenAggregationWindow)
                {
                    BrowserUI.ActionManager.runActionWithLogging(AnalysisActions.ShowAggregationWindow, m_experimentAdapter.ExperimentViewerContext, "NoActivate", "analysis_ui");
                }
                else if (hasTracking && AnalysisUIPreferences.OpenTrackEditor)
                {
                    BrowserUI.ActionManager.runActionWithLogging("objecttrackeditor.actions.ShowTrackEditor", m_experimentAdapter.ExperimentViewerContext, "NoActivate", "analysis_ui");
                }
                else if (AnalysisUIPreferences.OpenAnalysisProperties)
                {
                    BrowserUI.ActionManager.runActionWithLogging("objectstoreui.actions.ShowDialog", m_experimentAdapter.ExperimentViewerContext, "NoActivate", "analysis_ui");
                }
            }

            // Feature display does not depend on the storage branch above. Each feature id expands
            // into one reference per value index, so a feature with ValueCount 3 gives indices 0,
            // 1 and 2. An id with no registered descriptor gives none.
            if (featureIds.Count > 0)
            {
                var featureIdsArray = featureIds.SelectMany(featureId =>
                {
                    var featureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(featureId);
                    int count = featureDescriptor?.ValueCount ?? 0;
                    return Enumerable.Range(0, count).Select(index => new FeatureValueReference(featureId, index));
                }).ToArray();

                BrowserUI.ActionManager.runActionWithLogging("objectstoreui.actions.ShowFeatures", m_experimentAdapter.ExperimentViewerContext, featureIdsArray, "analysis_ui");
            }
        }

        /// <summary>
        /// Split and plain buttons are appended to Items when created, so creation order is display
        /// order.
        /// </summary>
        private ToolStripSplitButton CreateSplitButton(Image image, string tooltip)
        {
            var button = new ToolStripSplitButton(image);
            button.ToolTipText = tooltip;
            Items.Add(button);
            return button;
        }

        private ToolStripButton CreateButton(Image image, string tooltip)
        {
            return CreateButton(image, tooltip, new Padding(0));
        }

        /// <summary>
        /// The margin is added to the button's default Margin rather than replacing it, so
        /// Padding(0) leaves the default unchanged.
        /// </summary>
        private ToolStripButton CreateButton(Image image, string tooltip, Padding margin)
        {
            var button = new ToolStripButton(image);
            button.Margin += margin;
            button.ToolTipText = tooltip;
            Items.Add(button);

            return button;
        }

        /// <summary>
        /// Wraps the WPF control in an ElementHost so WinForms can host it, then in a
        /// ToolStripControlHost so the strip can show it as an item.
        /// </summary>
        private ToolStripControlHost CreateWpfToolStripControl(System.Windows.Controls.ContentControl contentControl)
        {
          ElementHost host = new ElementHost();
          host.Child = contentControl; // Your WPF UI
          var toolStripControlHost = new ToolStripControlHost(host);
          toolStripControlHost.Margin = new Padding(4, 5, 5, 5);
          Items.Add(toolStripControlHost);
          return toolStripControlHost;
        }


        void OnActiveOperationChanged(object sender, EventArgs args)
        {
            BrowserUI.RunUI(UpdateButtonState);
        }

        /// <summary>
        /// Refreshes the buttons so that only Stop stays enabled, then asks the adapter to disable
        /// its preview.
        /// </summary>
        void OnRunAsyncStarted(object sender, RunAsyncEventArgs args)
        {
            UpdateButtonState();

            m_experimentAdapter.DisablePreview();
        }

        /// <summary>
        /// Undo runs also raise this event, but only forward runs open result windows through
        /// ShowObjectsDialog.
        /// </summary>
        void OnRunAsyncCompleted(object sender, RunAsyncEventArgs args)
        {
            UpdateButtonState();

            if (!args.IsUndo)
            {
                ShowObjectsDialog();
            }
        }

        /// <summary>
        /// Adding or removing operations changes Count and so the Count - 1 limit, which is why the
        /// buttons are refreshed.
        /// </summary>
        void OnPipelineChanged(object sender, ListChangedEventArgs args)
        {
            UpdateButtonState();
        }
    }

}
