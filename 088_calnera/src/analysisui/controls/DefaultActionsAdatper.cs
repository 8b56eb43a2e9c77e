/*
 * Builds the standard context-menu actions for one pipeline operation (remove, rename, revert, run
 * to here, show result, preview and more or fewer settings) and keeps them in step with the
 * operation's state. Init creates each optional item only when the operation or its settings
 * control supports it, adds a separator named end-of-default, and then lets a settings control
 * implementing IContextMenuSettingsControl append its own items. OnMenuOpening recomputes visible,
 * enabled and checked flags; DoAction applies matching rules before simulating a click, so named
 * actions run the same handlers as the menu.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Vision.ProductUsage;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.operations;
using calnera.analysis.ui;
using calnera.analysis.ui.dialogs;
using calnera.analysisui.Resources;
using calnera.analysisui.commands;
using calnera.analysisui.Properties;

namespace calnera.analysisui.controls
{
    internal class DefaultActionsAdatper : IOperationActionAdapter
    {
        private readonly IOperationActionOwner m_owner;
        private readonly Action m_onNameChanged;
        /// <summary>
        /// Both images are loaded once in the constructor and swapped onto the more-settings item
        /// as the settings control expands or collapses.
        /// </summary>
        private Bitmap m_moreSettingsImage;
        private Bitmap m_fewerSettingsImage;
        private ToolStripMenuItem m_removeMenuItem;
        private ToolStripMenuItem m_setNameMenuItem;
        private ToolStripMenuItem m_revertMenuItem;
        private ToolStripMenuItem m_runMenuItem;
        private ToolStripMenuItem m_resultMenuItem;
        private ToolStripMenuItem m_previewMenuItem;
        private ToolStripMenuItem m_moreSettingsMenuItem;

        /// <summary>
        /// Action ids accepted by DoAction; any other id is ignored.
        /// </summary>
        public const string ActionRemove = "Remove";
        public const string ActionRename = "Rename";
        public const string ActionRevert = "Revert";
        public const string ActionRunTo = "Run";
        public const string ActionShowOutput = "ShowOutput";
        /// <summary>
        /// Captions for the collapsed and expanded states; OnMenuOpening switches between them.
        /// </summary>
        internal const string MoreSettingsText = "More settings";
        internal const string FewerSettingsText = "Fewer settings";

        public DefaultActionsAdatper(IOperationActionOwner owner, Action onNameChanged)
        {
            this.m_owner = owner;
            this.m_onNameChanged = onNameChanged;
            this.m_moreSettingsImage = OperationPartResources.more_16;
            this.m_fewerSettingsImage = OperationPartResources.less_16;
        }

        public void Init(ToolStripItemCollection toolStripItemCollection)
        {
            var operationAdapter = this.m_owner.OperationAdapter;

            // Required operations never get a remove item, so m_removeMenuItem stays null for
            // them.
            if (!operationAdapter.IsRequired)
            {
                //remove
                this.m_removeMenuItem = new ToolStripMenuItem(ActionRemove, OperationPartResources.remove_16)
                {
                    ImageScaling = ToolStripItemImageScaling.None
                };
                this.m_removeMenuItem.Click += this.handleRemoveClick;
                toolStripItemCollection.Add(this.m_removeMenuItem);
            }

            // Operations whose descriptor identifier marks them as fixed cannot be renamed and get
            // no rename item.
            if (!KnownAnalysisOperationIds.IsFixedOperation(operationAdapter.OperationDescriptor.Identifier))
            {
                //rename
                this.m_setNameMenuItem = new ToolStripMenuItem("Rename...");
                this.m_setNameMenuItem.Click += this.handleSetNameClick;
                toolStripItemCollection.Add(this.m_setNameMenuItem);
            }

            //undo
            this.m_revertMenuItem = new ToolStripMenuItem(ActionRevert, OperationPartResources.undo_16)
            {
                ImageScaling = ToolStripItemImageScaling.None
            };
            // Revert and run items are always created, which is why OnMenuOpening and DoAction use
            // them without null checks.
            this.m_revertMenuItem.Click += this.handleUndoClick;
            toolStripItemCollection.Add(this.m_revertMenuItem);

            //RunTo
            this.m_runMenuItem = new ToolStripMenuItem("Run pipeline to here", Properties.Resources.ControlPlay);
            this.m_runMenuItem.Click += this.handleRunToClick;
            toolStripItemCollection.Add(this.m_runMenuItem);

            // A result item is offered when the operation has any input or output port.
            if (operationAdapter.Operation.OutputPorts.Count > 0 || operationAdapter.Operation.InputPorts.Count > 0)
            {
                this.m_resultMenuItem = new ToolStripMenuItem("Show Result", OperationPartResources.icon_result_black_16) { ImageScaling = ToolStripItemImageScaling.None };
                this.m_resultMenuItem.Click += this.OnResultClick;
                toolStripItemCollection.Add(this.m_resultMenuItem);
            }

            if (this.m_owner.ViewPart.SettingsControl is IPreviewSettingsControl)
            {
                this.m_previewMenuItem = new ToolStripMenuItem("Show Preview", OperationPartResources.preview_off_16) { ImageScaling = ToolStripItemImageScaling.None };
                this.m_previewMenuItem.Click += this.OnPreviewClick;
                toolStripItemCollection.Add(this.m_previewMenuItem);
            }

            if (this.m_owner.ViewPart.SettingsControl is ExpandableSettingsControl)
            {
                this.m_moreSettingsMenuItem = new ToolStripMenuItem(DefaultActionsAdatper.MoreSettingsText);
                this.m_moreSettingsMenuItem.Click += this.handleMoreSettingsClick;
                toolStripItemCollection.Add(this.m_moreSettingsMenuItem);
            }

            // The named separator closes the default items; anything the settings control adds
            // comes after it.
            toolStripItemCollection.Add(new ToolStripSeparator() { Name = "end-of-default" });

            if (this.m_owner.ViewPart.SettingsControl is IContextMenuSettingsControl settingsControl)
                settingsControl.InitContextMenu(toolStripItemCollection);
        }

        public void OnMenuOpening(bool settingsEditable)
        {
            var state = this.m_owner.OperationAdapter.State;
            // An operation that has not executed yet counts as new: only new operations can be
            // removed, run to or previewed, and only executed ones show a result.
            var isNew = !this.m_owner.OperationAdapter.IsExecuted;

            if (this.m_removeMenuItem != null)
            {
                this.m_removeMenuItem.Enabled = isNew;
            }

            if (this.m_setNameMenuItem != null)
            {
                this.m_setNameMenuItem.Enabled = settingsEditable;
            }

            // Revert is offered only while the operation is in the Error state.
            this.m_revertMenuItem.Visible = (state == OperationState.Error);
            this.m_runMenuItem.Visible = isNew;

            if (this.m_resultMenuItem != null)
            {
                this.m_resultMenuItem.Checked = this.m_owner.ViewPart.ShowVoxelOutput;
                this.m_resultMenuItem.Visible = !isNew;
            }

            if (this.m_previewMenuItem != null)
            {
                var previewSettingsControl = this.m_owner.ViewPart.SettingsControl as IPreviewSettingsControl;
                if (previewSettingsControl != null)
                {
                    this.m_previewMenuItem.Enabled = previewSettingsControl.IsPreviewSupported;
                    this.m_previewMenuItem.Checked = previewSettingsControl.PreviewState == PreviewStates.Active;
                    this.m_previewMenuItem.Visible = isNew;
                }
            }

            if (this.m_owner.ViewPart.SettingsControl is IContextMenuSettingsControl settingsControl)
                settingsControl.OnContextMenuOpening(settingsEditable);

            // Expanded controls show Fewer settings and always allow collapsing; collapsed ones
            // show More settings, enabled only when they can expand. The item is visible only
            // while CanBeExpanded is true, whatever the current state.
            if (this.m_moreSettingsMenuItem != null)
            {
                if (this.m_owner.ViewPart.SettingsControl is ExpandableSettingsControl settingsControl1)
                {
                    if (settingsControl1.Expanded)
                    {
                        this.m_moreSettingsMenuItem.Text = DefaultActionsAdatper.FewerSettingsText;
                        this.m_moreSettingsMenuItem.Image = this.m_fewerSettingsImage;
                        this.m_moreSettingsMenuItem.Enabled = true;
                    }
                    else
                    {
                        this.m_moreSettingsMenuItem.Text = DefaultActionsAdatper.MoreSettingsText;
                        this.m_moreSettingsMenuItem.Image = this.m_moreSettingsImage;
                        this.m_moreSettingsMenuItem.Enabled = settingsControl1.CanBeExpanded;
                    }
                    this.m_moreSettingsMenuItem.Visible = settingsControl1.CanBeExpanded;
                }
            }
        }

        /// <summary>
        /// Recomputes the same state as OnMenuOpening, sets the item's visible or enabled flag from
        /// it, then calls PerformClick so the normal click handler does the work. Items that Init
        /// never created are skipped, and Rename here is gated on the operation being new rather
        /// than on settingsEditable.
        /// </summary>
        public void DoAction(string actionId)
        {
            var state = this.m_owner.OperationAdapter.State;
            var isNew = !this.m_owner.OperationAdapter.IsExecuted;

            switch (actionId)
            {
                case ActionRemove:
                    if (this.m_removeMenuItem != null)
                    {
                        this.m_removeMenuItem.Enabled = isNew;
                        this.m_removeMenuItem.PerformClick();
                    }
                    break;
                case ActionRename:
                    if (this.m_setNameMenuItem != null)
                    {
                        this.m_setNameMenuItem.Enabled = isNew;
                        this.m_setNameMenuItem.PerformClick();
                    }
                    break;
                case ActionRevert:
                    this.m_revertMenuItem.Visible = (state == OperationState.Error);
                    this.m_revertMenuItem.PerformClick();
                    break;
                case ActionRunTo:
                    this.m_runMenuItem.Visible = isNew;
                    this.m_runMenuItem.PerformClick();
                    break;
                case ActionShowOutput:
                    if (this.m_resultMenuItem != null)
                    {
                        this.m_resultMenuItem.Visible = !isNew;
                        this.m_resultMenuItem.PerformClick();
                    }
                    break;
            }
        }

        private void handleRemoveClick(object sender, EventArgs e)
        {
            // Records a usage event under the operation's descriptor identifier, then deletes the
            // operation by its current index in the pipeline.
            var pipeline = this.m_owner.OperationAdapter.Pipeline;
            //Log
            ProductUsage.LogEvent("analysisPanel_operation_remove", this.m_owner.OperationAdapter.OperationDescriptor.Identifier, "analysis_ui");

            AnalysisCommands.DeleteOperator(this.m_owner.ExperimentAdapter.Experiment, pipeline.IndexOf(this.m_owner.OperationAdapter));
        }

        private void handleSetNameClick(object sender, EventArgs args)
        {
            using (var dlg = new RenameOperationDialog(this.m_owner.OperationAdapter))
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    var newName = dlg.NewName;
                    this.m_owner.OperationAdapter.Name = newName;
                    // The callback is optional and runs only after the new name has been assigned.
                    this.m_onNameChanged?.Invoke();
                }
            }
        }

        private void handleUndoClick(object sender, EventArgs e)
        {
            var operation = this.m_owner.OperationAdapter;
            var operationIndex = operation.Pipeline.IndexOf(operation);
            var activeIndex = operation.Pipeline.ActiveOperationIndex;
            // A negative active index is treated as 0 before the step count is computed.
            if (activeIndex < 0)
            {
                activeIndex = 0;
            }
            // Undoes back to this operation: with the active operation at index 5 and this one at
            // index 2, three steps are undone.
            var stepsToUndo = activeIndex - operationIndex;
            this.m_owner.ExperimentAdapter.Experiment.PipelineRunner.UndoN(stepsToUndo);
        }

        private void handleRunToClick(object sender, EventArgs e)
        {
            var operation = this.m_owner.OperationAdapter;
            var indexOper = operation.Pipeline.IndexOf(operation);
            var indexAct = operation.Pipeline.ActiveOperationIndex;
            // Steps needed so this operation is the last one run: with this operation at index 4
            // and the active one at 1, 4 - 1 + 1 = 4 steps run; if this operation lies before the
            // active one, Math.Max clamps the count to 0.
            var stepsToDo = Math.Max(indexOper - indexAct + 1, 0);
            this.m_owner.ExperimentAdapter.Experiment.PipelineRunner.RunAsync(stepsToDo);
        }

        private void OnResultClick(object sender, EventArgs e)
        {
            // Uses the view part's operation adapter; the check mark in OnMenuOpening reads
            // ShowVoxelOutput from the same view part.
            this.m_owner.ExperimentAdapter.ShowVoxelOutput(this.m_owner.ViewPart.OperationAdapter);
        }

        private void OnPreviewClick(object sender, EventArgs e)
        {
            if (this.m_owner.ViewPart.SettingsControl is IPreviewSettingsControl settingsControl)
            {
                // Toggles between Active and Standby; any state other than Active switches to
                // Active.
                if (settingsControl.PreviewState == PreviewStates.Active)
                    settingsControl.PreviewState = PreviewStates.Standby;
                else
                    settingsControl.PreviewState = PreviewStates.Active;
            }
        }

        private void handleMoreSettingsClick(object sender, EventArgs e)
        {
            if (this.m_owner.ViewPart.SettingsControl is ExpandableSettingsControl settingsControl)
            {
                // Collapsing is always allowed; expanding happens only when CanBeExpanded is true,
                // and then also un-collapses the view part so the extra settings can be seen.
                if (settingsControl.Expanded)
                {
                    settingsControl.Expanded = false;
                }
                else if (settingsControl.CanBeExpanded)
                {
                    settingsControl.Expanded = true;
                    if (this.m_owner.ViewPart.IsCollapsed)
                        this.m_owner.ViewPart.IsCollapsed = false;
                }
            }
        }
    }
}
