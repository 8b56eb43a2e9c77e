/*
 * Hosts the analysis pipeline view. It builds a header, a button panel, a status panel, the
 * PipelineControl and an add-operation panel, all sharing one experiment adapter, and stacks them
 * by docking. It follows the adapter's ExperimentChanged, moving its event subscriptions to the
 * new experiment, handing that experiment's pipeline to PipelineControl and taking the title from
 * the pipeline descriptor's Name. The IPipelineViewPart members forward to PipelineControl. It
 * also tracks which operation part shows the voxel output, and before a pipeline is saved it drops
 * layout entries whose key matches no operation.
 */
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.viewpanel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace calnera.analysisui.controls
{
    [DesignerCategory("Generic")]
    internal class PipelineViewPart : Panel, calnera.analysisui.viewpanel.IPipelineViewPart
    {
        private PipelineHeaderPanel m_headerPanel;

        private PipelineButtonPanel m_buttonPanel;

        private PipelineControl m_pipelineControl;

        private PipelineStatusPanel m_statusPanel;

        private PipelineAddOperationPanel m_addOperationPanel;

        /// <summary>
        /// The part that currently has ShowVoxelOutput set to true, or null when no part has it.
        /// </summary>
        private IOperationViewPart m_resultViewPart;

        /// <summary>
        /// The experiment whose events are subscribed; replaced in handleExperimentChanged and
        /// unsubscribed in Dispose.
        /// </summary>
        private calnera.analysis.ui.Experiment m_experiment;
        private calnera.analysis.ui.IExperimentAdapter m_experimentAdapter;
        public PipelineViewPart(calnera.analysis.ui.IExperimentAdapter experimentAdapter)
        {
            Text = "Analysis Pipeline";
            Name = "AnalysisPanel";

            m_experimentAdapter = experimentAdapter;
            // No experiment is read here, so m_experiment stays null and the title stays the
            // default until the first ExperimentChanged.
            m_experimentAdapter.ExperimentChanged += handleExperimentChanged;

            m_pipelineControl = new PipelineControl(experimentAdapter);
            m_headerPanel = new PipelineHeaderPanel(experimentAdapter);
            m_buttonPanel = new PipelineButtonPanel(experimentAdapter);
            // The status panel gets the same PipelineControl so that clicking a message can scroll
            // to that operation's part.
            m_statusPanel = new PipelineStatusPanel(experimentAdapter, m_pipelineControl);
            m_addOperationPanel = new PipelineAddOperationPanel(m_experimentAdapter);

            // WinForms docks the last-added control first, so from the top come header, buttons,
            // status and the top line; from the bottom come the add-operation panel and then the
            // bottom line; PipelineControl, added first, fills what is left.
            Controls.Add(m_pipelineControl);
            Controls.Add(new Control() { BackColor = System.Drawing.SystemColors.ControlDark, Height = 1, Dock = DockStyle.Top });
            Controls.Add(new Control() { BackColor = System.Drawing.SystemColors.ControlDark, Height = 1, Dock = DockStyle.Bottom });
            Controls.Add(m_addOperationPanel);
            Controls.Add(m_statusPanel);
            Controls.Add(m_buttonPanel);
            Controls.Add(m_headerPanel);

            m_pipelineControl.Margin = new Padding(0);
            m_pipelineControl.Dock = DockStyle.Fill;

            m_headerPanel.Dock = DockStyle.Top;

            m_buttonPanel.Margin = new Padding(0);
            m_buttonPanel.AutoSize = true;
            m_buttonPanel.Dock = DockStyle.Top;

            m_statusPanel.Margin = new Padding(0);
            m_statusPanel.AutoSize = true;
            m_statusPanel.Dock = DockStyle.Top;

            m_addOperationPanel.Margin = new Padding(0);
            m_addOperationPanel.AutoSize = true;
            m_addOperationPanel.Dock = DockStyle.Bottom;
        }

        /// <summary>
        /// Forwards to PipelineControl's NoPipelineError in both directions.
        /// </summary>
        public string NoExperimentError
        {
            get
            {
                return m_pipelineControl.NoPipelineError;
            }
            set
            {
                m_pipelineControl.NoPipelineError = value;
            }
        }

        public void ShowAddOperation()
        {
            m_addOperationPanel.ShowAddOperation();
        }

        #region IPipelineViewPart

        public IEnumerable<IOperationViewPart> GetOperationViewParts()
        {
            return m_pipelineControl.GetOperationViewParts();
        }

        public IOperationViewPart FindPipelinePart(OperationAdapter operation)
        {
            return m_pipelineControl.FindPipelinePart(operation);
        }

        public void SetCollapsed(bool isCollapsed)
        {
            m_pipelineControl.SetCollapsed(isCollapsed);
        }

        /// <summary>
        /// Scrolls to the first part whose settings control is an IPreviewSettingsControl in the
        /// Active state and stops there; does nothing if no part matches.
        /// </summary>
        public void MakeActivePreviewControlVisible()
        {
            foreach (var viewPart in GetOperationViewParts())
            {
                var previewSettingsControl = viewPart.SettingsControl as IPreviewSettingsControl;
                if (previewSettingsControl != null && previewSettingsControl.PreviewState == PreviewStates.Active)
                {
                    m_pipelineControl.ScrollControlIntoView(viewPart.ViewPartControl);
                    break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Handlers come off the old experiment before the field is replaced, so its events stop
        /// reaching this view.
        /// </summary>
        private void handleExperimentChanged(object sender, EventArgs e)
        {
            if (m_experiment != null) {
                m_experiment.PipelineDescriptor.PropertyChanged -= OnPipelineDescriptor_NameChanged;
                m_experiment.SavingPipeline -= this.OnExperiment_SavingPipeline;
                m_experiment.VoxelOutputOperationChanged -= OnExperiment_VoxelOutputOperationChanged;
            }

            m_experiment = m_experimentAdapter.Experiment;

            // Cleared first so PipelineControl drops the old pipeline even when the new experiment
            // is null.
            m_pipelineControl.Pipeline = null;
            if (m_experiment != null) {
                m_experiment.PipelineDescriptor.PropertyChanged += OnPipelineDescriptor_NameChanged;
                m_experiment.SavingPipeline += OnExperiment_SavingPipeline;
                m_experiment.VoxelOutputOperationChanged += OnExperiment_VoxelOutputOperationChanged;

                m_pipelineControl.Pipeline = m_experiment.Pipeline;
            }
            UpdateViewPartTitle();
        }

        /// <summary>
        /// Moves the voxel-output flag from the old part to the new one: if output moves from part
        /// A to part B, A is set false and B true. If the part is unchanged, nothing happens. If
        /// the output operation is null or has no part, the flag is only cleared.
        /// </summary>
        private void OnExperiment_VoxelOutputOperationChanged(object sender, EventArgs e)
        {
            var vo = m_experiment.VoxelOutputOperation;
            var obj = vo != null ? FindPipelinePart(vo) : null;
            if (m_resultViewPart == obj)
            {
                return;
            }

            if (m_resultViewPart != null)
            {
                m_resultViewPart.ShowVoxelOutput = false;
            }

            m_resultViewPart = obj;

            if (m_resultViewPart != null)
            {
                m_resultViewPart.ShowVoxelOutput = true;
            }
        }

        /// <summary>
        /// Only changes to the "Name" property update the title; other descriptor properties are
        /// ignored.
        /// </summary>
        private void OnPipelineDescriptor_NameChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Name")
            {
                return;
            }
            calnera.BrowserUI.RunUI(UpdateViewPartTitle);
        }

        /// <summary>
        /// Falls back to the default title when there is no experiment or no descriptor.
        /// </summary>
        private void UpdateViewPartTitle()
        {
            if (m_experiment != null && m_experiment.PipelineDescriptor != null)
            {
                this.Text = m_experiment.PipelineDescriptor.Name;
            }
            else
            {
                this.Text = "Analysis Pipeline";
            }
        }

        private void OnExperiment_SavingPipeline(object sender, EventArgs e)
        {
            // remove all layout datas , that are not removed when a operation was deleted (for example temporary operations)
            var layoutData = m_experiment.Pipeline.LayoutData;
            // Keys are cast to string to compare with operation identifiers; with layout keys {a,
            // b, t} and operations {a, b}, only t is removed.
            var layoutKeys = layoutData.Keys.Cast<string>();
            var operationKeys = m_experiment.Pipeline.Items.Select(op => op.Identifier);
            // ToArray takes the keys to remove up front, so layoutData is not enumerated while
            // entries are being removed from it.
            var keysToRemove = layoutKeys.Except(operationKeys).ToArray();
            foreach (var key in keysToRemove)
            {
                layoutData.Remove(key);
            }
            // PipelineControl updates the layout data only after the stale entries are gone.
            m_pipelineControl.UpdatePipelineLayoutData();
        }

        /// <summary>
        /// The descriptor, saving and voxel-output handlers are detached from the current experiment
        /// here, along with the adapter subscription.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_experiment != null)
            {
                m_experiment.PipelineDescriptor.PropertyChanged -= OnPipelineDescriptor_NameChanged;
                m_experiment.SavingPipeline -= OnExperiment_SavingPipeline;
                m_experiment.VoxelOutputOperationChanged -= OnExperiment_VoxelOutputOperationChanged;
            }
            // Unsubscribing here happens whatever the value of disposing.
            if (m_experimentAdapter != null)
            {
                m_experimentAdapter.ExperimentChanged -= handleExperimentChanged;
            }
            base.Dispose(disposing);
        }
    }
}
