/*
 * Edits a CompartmentOperation's compartment hierarchy through a CompartmentViewModel, with one
 * item control per input stacked above an add-input button. SetOperation hooks pipeline and
 * operation events: pipeline changes refresh the model's available inputs, and a RootNode change
 * reloads the model from the operation's hierarchy and then syncs the item controls. Edits made in
 * the panel change m_model.Inputs, whose ListChanged handler writes the whole hierarchy back to
 * the operation unless it is running or finished. The counter m_suspendUpdateOperation keeps the
 * two directions apart, so a write-back does not trigger a reload and a reload does not trigger a
 * write-back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.settings;
using calnera.analysisoperations.coloc;
using calnera.analysisoperations.util;

namespace analysis.operations.ui.coloc
{
    internal class CompartmentSettingsControl : UserControl, DisposableSettingsControl, ISettingsControl, IOutputSettingsControl
    {
        private const int MaxIndent = 4;

        private CompartmentOperation m_operation;
        private Experiment m_experiment;
        private CompartmentViewModel m_model = new CompartmentViewModel("Add input");
        private Pipeline m_pipeline;
        private AddInputButton m_addInputButton;
        /// <summary>
        /// Nesting counter rather than a flag: UpdateInputOperationItems raises it again inside
        /// SetOperation, and a bool would be cleared by the inner section too early.
        /// </summary>
        private int m_suspendUpdateOperation = 0;
        private IContainer components = null;
        private Panel m_content;

        public CompartmentSettingsControl()
        {
            InitializeComponent();

            SuspendLayout();
            m_addInputButton = new AddInputButton();
            m_addInputButton.Dock = DockStyle.Bottom;
            m_addInputButton.MinimumSize = new System.Drawing.Size(100, 22);
            this.Controls.Add(m_addInputButton);
            // WinForms docks children from the highest index down, so index 1 puts the button
            // between the label and m_content: the label takes the left edge first, the button
            // takes the bottom of what remains, and m_content fills the rest.
            Controls.SetChildIndex(m_addInputButton, 1);
            ResumeLayout(false);
            PerformLayout();
            m_addInputButton.Click += m_addInputButton_Click;
            m_model.Inputs.ListChanged += m_model_Inputs_ListChanged;
        }

        public void SetOperation(Experiment experiment, CompartmentOperation operation)
        {
            m_experiment = experiment;
            var pipeline = experiment?.Pipeline;
            // The old pipeline is unsubscribed before the swap so it stops calling into this
            // control; the experiment, and so the pipeline, may be null.
            if(m_pipeline != null)
            {
                m_pipeline.Changed -= OnPipelineChanged;
                m_pipeline.ConnectionChanged -= OnPipelineConnectionChanged;
                m_pipeline.OperationRenamed -= OnOperationRenamed;
            }
            m_pipeline = pipeline;
            if (m_pipeline != null)
            {
                m_pipeline.Changed += OnPipelineChanged;
                m_pipeline.ConnectionChanged += OnPipelineConnectionChanged;
                m_pipeline.OperationRenamed += OnOperationRenamed;
            }

            if (m_operation != null)
                m_operation.PropertyChanged -= OnOperation_PropertyChanged;
            m_operation = operation;
            if (m_operation != null)
            {
                m_operation.PropertyChanged += OnOperation_PropertyChanged;
                // Raised so ListChanged events fired while loading the new operation are not
                // written straight back into it.
                m_suspendUpdateOperation++;
                UpdateInputList();
                UpdateInputOperationItems();
                m_suspendUpdateOperation--;
            }
        }

        void DisposableSettingsControl.DisposeSettingsControl()
        {
            // Passing nulls detaches every pipeline and operation handler and leaves the model as
            // it is.
            SetOperation(null, null);
        }

        private void OnOperationRenamed(object sender, EventArgs e)
        {
            BrowserUI.RunUI(UpdateInputList);
        }

        private void OnPipelineConnectionChanged(object sender, EventArgs e)
        {
            BrowserUI.RunUI(UpdateInputList);
        }

        private void OnPipelineChanged(object sender, ListChangedEventArgs e)
        {
            BrowserUI.RunUI(UpdateInputList);
        }

        private void UpdateInputList()
        {
            // Once the adapter reports the operation as executed, the available-input list is left
            // frozen.
            if (m_operation == null || m_operation.Adapter.IsExecuted)
                return;
            m_model.UpdateAvailableInputsFromPort(m_operation.GetPrimaryInputPort());
        }

        private void OnOperation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Skips PropertyChanged events raised while this control is itself writing the
            // hierarchy.
            if (m_operation == null || m_suspendUpdateOperation > 0)
                return;

            if (e.PropertyName == nameof(CompartmentOperation.RootNode))
            {
                BrowserUI.RunUI(UpdateInputOperationItems);
            }
        }

        private void UpdateInputOperationItems()
        {
            m_suspendUpdateOperation++;
            m_model.UpdateFromCompartmentHierarchy(m_operation?.RootNode);
            UpdateInputControls();
            m_suspendUpdateOperation--;
        }

        private void m_model_Inputs_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Runs even when updates are suspended, because the button text and visibility depend
            // only on the model.
            UpdateAddInputButton();

            if (m_operation == null || m_suspendUpdateOperation > 0)
                return;

            // A running or finished operation is not modified; the model change stays local to the
            // panel.
            switch (m_operation.Adapter.State)
            {
                case OperationState.Running:
                case OperationState.Finished:
                    return;
                default:
                    break;
            }

            m_suspendUpdateOperation++;
            m_operation.SetCompartmentHierarchy(m_model.GetCompartmentHierarchy());
            m_suspendUpdateOperation--;
        }

        private void UpdateAddInputButton()
        {
            if (m_addInputButton == null)
                return;
            m_addInputButton.Text = m_model.AddButtonText;
            m_addInputButton.Visible = m_model.MoreInputsPossible;
        }

        private void UpdateInputControls()
        {
            // Fast path when the existing controls already show the model's items in the same
            // order.
            if (m_model.Inputs.SequenceEqual(m_content.Controls.OfType<CompartmentNodeItemControl>().Select(control => control.Model)))
            {
                return;
            }

            // Every model item starts mapped to null and is later matched to a reusable control; a
            // duplicate item in Inputs would make ToDictionary throw.
            var controlByNode = m_model.Inputs.ToDictionary(item => item, item => default(CompartmentNodeItemControl));
            var oldControls = m_content.Controls.OfType<CompartmentNodeItemControl>().ToArray();

            m_content.SuspendLayout();
            // Clear only detaches the controls; those still in the model are re-added below, and
            // the rest are unhooked and disposed.
            m_content.Controls.Clear();

            foreach (var control in oldControls)
            {
                if (controlByNode.ContainsKey(control.Model))
                {
                    controlByNode[control.Model] = control;
                }
                else
                {
                    control.LeftClicked -= OnItemControlLeftClicked;
                    control.RightClicked -= OnItemControlRightClicked;
                    control.OutputClicked -= OnItemControlOutputClicked;
                    control.RemoveClicked -= OnItemControlRemoveClicked;
                    control.Dispose();
                }
            }

            // Items dock to Bottom, so the last one added is docked first at the lowest position
            // and the first input ends up at the top.
            foreach (var input in m_model.Inputs)
            {
                var control = controlByNode[input] ?? CreateNewControl(input);
                m_content.Controls.Add(control);
            }

            m_content.ResumeLayout();
        }

        private CompartmentNodeItemControl CreateNewControl(CompartmentNodeItem model)
        {
            var control = new CompartmentNodeItemControl(model, m_model.AvailableInputs);
            control.LeftClicked += OnItemControlLeftClicked;
            control.RightClicked += OnItemControlRightClicked;
            control.OutputClicked += OnItemControlOutputClicked;
            control.RemoveClicked += OnItemControlRemoveClicked;
            control.Dock = DockStyle.Bottom;
            return control;
        }

        private void m_addInputButton_Click(object sender, EventArgs e)
        {
            // Picks the first available input not yet used, else the last available one, else
            // null. With available [A,B,C] and used [A,C] it picks B; with all used it picks C.
            var usedInputs = m_model.Inputs.Select(model => model.Input)
                .Where(x => x != null);
            var unusedInput = m_model.AvailableInputs.Except(usedInputs).FirstOrDefault()
                                  ?? m_model.AvailableInputs.LastOrDefault();

            // Stays 0 when the primary output port has no spatial extent.
            double distanceMHD = 0;
            var spatial = m_operation.GetPrimaryOutputPort().Extent;
            if (spatial != null)
            {
                distanceMHD = DistanceUtil.GetDefaultDistance(spatial.PixelSize.X);
            }

            // A null input marks the item invalid; the first item is the root at indent 0, and
            // later items start one level below it.
            var model = new CompartmentNodeItem()
            {
                Input = unusedInput,
                Settings = new CompartmentNodeSettings { MaximumDistance = distanceMHD },
                IsValid = unusedInput != null,
                Indent = m_model.Inputs.Count == 0 ? 0 : 1
            };

            // The control is created here because m_model_Inputs_ListChanged only writes the
            // hierarchy back and never rebuilds item controls.
            m_content.Controls.Add(CreateNewControl(model));
            m_model.Inputs.Add(model);
        }

        private void OnItemControlLeftClicked(object sender, EventArgs e)
        {
            if (sender is CompartmentNodeItemControl control)
            {
                // Left click lowers the indent by one level, while the right-click handler raises
                // it by one.
                m_model.Indent(control.Model, -1);
            }
        }

        private void OnItemControlRightClicked(object sender, EventArgs e)
        {
            if (sender is CompartmentNodeItemControl control)
            {
                m_model.Indent(control.Model, 1);
            }
        }

        private void OnItemControlOutputClicked(object sender, EventArgs e)
        {
            if (sender is CompartmentNodeItemControl control)
            {
                if (control.Model.Input == null)
                    return;

                // A negative index means the item is no longer in the model.
                var index = m_model.Inputs.IndexOf(control.Model);
                if (index < 0)
                    return;

                // The output name is built from this item's name and the names of its ancestors.
                var outputName = CompartmentNode.BuildOutputName(m_model.GetThisAndAncestorNames(index).ToArray());
                var children = m_model.GetChildren(index).ToArray();
                // index == 0 tells the dialog model that this item is the root.
                var model = new EditCompartmentOutputModel(m_experiment, control.Model.Input.ShortName, control.Model.Settings, outputName, index == 0);
                foreach(var child in children)
                {
                    // A child with no input cancels the whole dialog, not only that child's
                    // filtered output.
                    if (child.Input == null)
                        return;

                    model.FilteredOutputs.Add(new FilteredOutputModel(m_experiment, child.Settings,
                        CompartmentNode.BuildFilteredOutputName(child.Input.Name, outputName)));
                }

                var dialog = new EditCompartmentOutputDialog() { DataContext = model };
                dialog.SetMinimumHeight(model);
                var result = dialog.ShowDialog(true);
                // ShowDialog returns a nullable bool, and only an explicit true applies the edits.
                if (result == true)
                {
                    var settings = control.Model.Settings;
                    settings.ProvideAsOutput = model.ProvideAsOutput;
                    settings.OutputName = model.OutputName;
                    settings.ProvideDistanceAsFeature = model.StoreDistanceFeature;
                    settings.ProvideOverlapAsFeature = model.StoreOverlapFeature;
                    settings.ProvideModeTags = model.ProvideModeTags;
                    // children and FilteredOutputs are index-aligned because both were filled in
                    // the same loop.
                    for (int i = 0; i < children.Length; i++)
                    {
                        var child = children[i];
                        var output = model.FilteredOutputs[i];
                        child.Settings.ProvideAsFilteredOutputForParent = output.ProvideAsOutput;
                        child.Settings.FilteredOutputForParentName = output.OutputName;
                    }
                    control.Model.Settings = settings;
                }
            }
        }

        private void OnItemControlRemoveClicked(object sender, EventArgs e)
        {
            if (sender is CompartmentNodeItemControl control)
            {
                // Removed directly here for the same reason as in the add handler; the ListChanged
                // handler does not touch the controls.
                m_content.Controls.Remove(control);
                m_model.Inputs.Remove(control.Model);
            }
        }

        #region ISettingsControl Members

        void ISettingsControl.InitializeOperation()
        {
            // With no object tags the operation is left unconfigured.
            var objectTags = StorageFactory.FindOperationObjectTags(m_operation.GetPrimaryInputPort()).ToArray();
            if (!objectTags.Any())
                return;

            // Choose the second last object tag as nuclei input. If there's only one operation, use it.
            var nucleiTag = objectTags[Math.Max(0, objectTags.Length - 2)].First();
            // Choose the last object tag as compartment input.
            var cytoplasmTag = objectTags.Last().First();

            // Builds a two-level hierarchy. With three tag groups, nuclei comes from group 1 and
            // cytoplasm from group 2; with a single group, both come from group 0.
            var cytoplasmNode = new CompartmentNode() { Input = cytoplasmTag };
            var roothNode = new CompartmentNode() { Input = nucleiTag };
            roothNode.Add(cytoplasmNode);
            roothNode.InitializeSettings(this.m_operation.GetPrimaryInputPort());
            cytoplasmNode.InitializeSettings(this.m_operation.GetPrimaryInputPort());

            m_operation.SetCompartmentHierarchy(roothNode);
        }

        void ISettingsControl.UpdateUIControls(SettingsControlChanges changes)
        {
        }

        public OutputVisualization OutputControlVisualization => OutputVisualization.ActiveOnly;
        public OutputVisualization OutputDialogVisualization => OutputVisualization.All;
        public string AdditionalInformationAboutOutputs => "Additional outputs can be defined separately for each input.";

        #endregion

        /// <summary>
        /// Only designer components are disposed here; child controls, including the item controls,
        /// are disposed by the base UserControl.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The label docks to the left edge, and m_content fills the space that remains, sizing to
        /// its item controls.
        /// </summary>
        private void InitializeComponent()
        {
            m_content = new Panel();
            Label label = new Label();
            SuspendLayout();
            // 
            // m_content
            // 
            m_content.AutoSize = true;
            m_content.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_content.Dock = DockStyle.Fill;
            m_content.Location = new System.Drawing.Point(46, 0);
            m_content.Margin = new Padding(3, 0, 3, 3);
            m_content.Name = "m_content";
            m_content.Size = new System.Drawing.Size(0, 0);
            m_content.TabIndex = 1;
            // 
            // label
            // 
            label.AutoSize = true;
            label.Dock = DockStyle.Left;
            label.Location = new System.Drawing.Point(7, 0);
            label.Name = "label";
            label.Padding = new Padding(0, 7, 0, 0);
            label.Size = new System.Drawing.Size(39, 20);
            label.TabIndex = 2;
            label.Text = "Inputs:";
            // 
            // CompartmentSettingsControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(m_content);
            Controls.Add(label);
            Name = "CompartmentSettingsControl";
            Padding = new Padding(7, 0, 9, 0);
            Size = new System.Drawing.Size(55, 0);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
