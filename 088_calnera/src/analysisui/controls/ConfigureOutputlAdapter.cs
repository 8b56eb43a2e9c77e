/*
 * Adds an output-configuration entry to an operation's context menu and applies what the user
 * accepts in the matching dialog back to the operation's output identifiers. Init creates at most
 * one of two items: a channel item when the operation implements IRenameChannelsOperation,
 * otherwise an outputs item when the operation has output ports. OnMenuOpening refreshes whichever
 * item exists each time the menu opens. The click handlers open a dialog, copy accepted results
 * onto identifiers matched by Id, then notify the operation and its pipeline.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.dialogs;
using calnera.analysisui.settings;
using calnera.analysisui.wpf;
using calnera.browser;

namespace calnera.analysisui.controls
{
    internal class ConfigureOutputlAdapter : IOperationActionAdapter
    {
        private readonly IOperationActionOwner m_owner;
        /// <summary>
        /// Null unless Init created it; because Init returns right after adding the channel item,
        /// at most one of these two items exists for an operation.
        /// </summary>
        private ToolStripMenuItem m_configureOutputsMenuItem;
        private ToolStripMenuItem m_renameChannelMenuItem;

        public ConfigureOutputlAdapter(IOperationActionOwner owner)
        {
            this.m_owner = owner;
        }

        public void Init(ToolStripItemCollection toolStripItemCollection)
        {
            // Channel renaming takes precedence: the early return means an
            // IRenameChannelsOperation never also gets the generic Configure Outputs item, even
            // when it has output ports.
            if (this.m_owner.OperationAdapter.Operation is IRenameChannelsOperation renameChannelsOperation)
            {
                this.m_renameChannelMenuItem = new ToolStripMenuItem("Configure Output Channels...");
                this.m_renameChannelMenuItem.Click += this.OnPerformNewChannels_Click;
                toolStripItemCollection.Add(this.m_renameChannelMenuItem);
                return;
            }

            if (this.m_owner.OperationAdapter.Operation.OutputPorts.Count > 0)
            {
                this.m_configureOutputsMenuItem = new ToolStripMenuItem("Configure Outputs...");
                this.m_configureOutputsMenuItem.Click += this.m_configureOutputsMenuItem_Click;
                toolStripItemCollection.Add(this.m_configureOutputsMenuItem);
            }
        }

        public void OnMenuOpening(bool settingsEditable)
        {
            if (this.m_configureOutputsMenuItem != null)
            {
                // Visibility starts from whether the ports report any output and is forced off
                // when the settings control's output dialog visualization is None; Enabled follows
                // settingsEditable separately, so a hidden item can still be enabled.
                var visible = this.m_owner.OperationAdapter.Operation.OutputPorts.HasOutput();

                if (this.m_owner.ViewPart.SettingsControl is IOutputSettingsControl settingsControl && settingsControl.OutputDialogVisualization == OutputVisualization.None)
                    visible = false;

                this.m_configureOutputsMenuItem.Visible = visible;
                this.m_configureOutputsMenuItem.Enabled = settingsEditable;
            }

            // Init created the channel item whenever the operation is an IRenameChannelsOperation,
            // so it is non-null in this branch; its check mark mirrors CreateNewChannels.
            var op = this.m_owner.OperationAdapter.Operation as IRenameChannelsOperation;
            if (op is not null)
            {
                this.m_renameChannelMenuItem.Checked = op.CreateNewChannels;
                this.m_renameChannelMenuItem.Enabled = settingsEditable;
            }
        }

        private void OnPerformNewChannels_Click(object sender, EventArgs e)
        {
            var op = this.m_owner.OperationAdapter.Operation as IRenameChannelsOperation;

            if (op is not null)
            {
                // An operation that cannot override its original channels gets the generic outputs
                // dialog instead of the channel dialog.
                if (op.CanOverrideOriginalChannels)
                {
                    var dlg = new ConfigureChannelsDialog();
                    dlg.Model = new ConfigureChannelsModel(op);
                    // Comparing with true means both a cancel and a missing result leave the
                    // operation untouched.
                    if (dlg.ShowDialog(true) == true)
                    {
                        op.CreateNewChannels = dlg.Model.UseCustomNames;
                        if (op.CreateNewChannels)
                        {
                            // Names are matched by identifier Id; an output whose Id is not in the
                            // dictionary keeps its current name.
                            var customNames = dlg.Model.GetCustomNames();
                            var allIdentifiers = this.m_owner.OperationAdapter.Operation.OutputPorts.SelectMany(port => port.GetOutputs(false));
                            foreach (var outputIdentifier in allIdentifiers)
                            {
                                if (customNames.TryGetValue(outputIdentifier.Id, out var customName))
                                {
                                    outputIdentifier.Name = customName;
                                }
                            }
                        }
                        else
                        {
                            // clear all vos in visual output ports
                            foreach (var op_port in this.m_owner.OperationAdapter.Operation.OutputPorts.Where(port => port.StorageType == StorageType.Voxel))
                            {
                                op_port.ClearOutputs();
                            }
                        }

                        // Both notifications run after every accepted dialog, whichever branch
                        // ran, so the pipeline re-reads this operation's outputs.
                        this.m_owner.OperationAdapter.Operation.NotifyPropertiesChanged();
                        this.m_owner.OperationAdapter.Pipeline.NotifyOperationOutputsChanged(this.m_owner.OperationAdapter);
                    }
                }
                else
                {
                    OpenConfigureOutputsDialog(this.m_owner);
                }
            }
        }

        private void m_configureOutputsMenuItem_Click(object sender, EventArgs e)
        {
            OpenConfigureOutputsDialog(this.m_owner);
        }

        /// <summary>
        /// Shared by both menu paths; if Initialize returns false the dialog is never shown, and
        /// the using block disposes it either way.
        /// </summary>
        internal static void OpenConfigureOutputsDialog(IOperationActionOwner owner)
        {
            using (var dlg = new OutputConfigurationDialog())
            {
                if (dlg.Initialize(owner.ViewPart.SettingsControl, owner.OperationAdapter.Operation))
                {
                    //Update OutputItemModels -> voi name and visibility may have changed
                    if (dlg.ShowDialog(owner.ViewPart.SettingsControl) == DialogResult.OK)
                    {
                        var dict = dlg.GetOutputItemDictionary();
                        var allIdentifiers = owner.OperationAdapter.Operation.OutputPorts.SelectMany(port => port.GetOutputs(false));
                        foreach (var voId in allIdentifiers)
                        {
                            if (dict.TryGetValue(voId.Id, out var outputItemModel))
                            {
                                OutputSettingsControl.UpdateOutput(voId, outputItemModel);
                            }
                        }

                        owner.OperationAdapter.Operation.NotifyPropertiesChanged();
                        owner.OperationAdapter.Pipeline.NotifyOperationOutputsChanged(owner.OperationAdapter);
                    }
                }
            }
        }
    }
}
