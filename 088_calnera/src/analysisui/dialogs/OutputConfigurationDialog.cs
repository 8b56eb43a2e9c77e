/*
 * Dialog that lets the user edit an operation's outputs. They are split into a "fixed" list and an
 * "optional" list, each shown in an OutputDefinitionControl. Initialize must be called before
 * showing: it fills both lists from the operation's output ports and returns false when there is
 * nothing to show. The dialog takes its filter mode and extra text from the settings control when
 * that control implements IOutputSettingsControl. After any list change the Ok button is enabled
 * only while every item is valid, and GetOutputItemDictionary hands the edited items back keyed by
 * Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.controls;
using calnera.analysisui.settings;
using BrowserControls;

namespace calnera.analysisui.dialogs
{
    public class OutputConfigurationDialog : WizardDialog
    {
        private IContainer components = null;

        private Panel m_contentPanel;

        private OutputDefinitionControl m_fixedOutputs;

        private Label m_optionalLabel;

        private Label m_fixedLabel;

        private OutputDefinitionControl m_optionalOutputs;

        private Label m_additionalInformationMessage;

        public OutputConfigurationDialog()
        {
            InitializeComponent();
            // These assignments must follow InitializeComponent, which sets AcceptButton and
            // CancelButton to null. Finish then closes the dialog with OK.
            base.InfoPanel.Visible = false;
            CancelButton = base.ButtonPanel.CancelButton;
            AcceptButton = base.ButtonPanel.FinishButton;
            AcceptButton.DialogResult = DialogResult.OK;
            StartPosition = FormStartPosition.CenterParent;
            MinimumSize = new Size(600, 150);
        }

        internal bool Initialize(Control settingsControl, Operation operation)
        {
            Text = "Edit Output for " + operation.Name;
            // Without IOutputSettingsControl every output is shown and no extra message appears.
            OutputVisualization outputVisualization = OutputVisualization.All;
            string text = string.Empty;
            if (settingsControl is IOutputSettingsControl outputSettingsControl)
            {
                outputVisualization = outputSettingsControl.OutputDialogVisualization;
                text = outputSettingsControl.AdditionalInformationAboutOutputs;
            }
            if (outputVisualization == OutputVisualization.None)
            {
                return false;
            }
            // Only ActiveOnly passes true to GetOutputs; All and PrimaryOnly both start from the
            // full list.
            OutputIdentifier[] array = (from port in operation.OutputPorts
                                        from output in port.GetOutputs(outputVisualization == OutputVisualization.ActiveOnly)
                                        select output).ToArray();
            if (array == null || array.Length == 0)
            {
                return false;
            }
            if (outputVisualization == OutputVisualization.PrimaryOnly)
            {
                // PrimaryOnly keeps just the first output of the first port that yielded any.
                array = new OutputIdentifier[1] { array.First() };
            }
            OutputIdentifier[] array2 = array;
            foreach (OutputIdentifier outputIdentifier in array2)
            {
                if (outputIdentifier.IsOptional)
                {
                    m_optionalOutputs.Model.Outputs.Add(OutputSettingsControl.NewItem(outputIdentifier, true));
                }
                else
                {
                    m_fixedOutputs.Model.Outputs.Add(OutputSettingsControl.NewItem(outputIdentifier, true));
                }
            }
            m_additionalInformationMessage.Text = text;
            // A label and its list are hidden together when that list received no outputs.
            m_fixedLabel.Visible = (m_fixedOutputs.Visible = m_fixedOutputs.Model.Outputs.Any());
            m_optionalLabel.Visible = (m_optionalOutputs.Visible = m_optionalOutputs.Model.Outputs.Any());
            m_additionalInformationMessage.Visible = !string.IsNullOrEmpty(text);
            // Handlers are attached after filling, so the initial adds do not touch the Ok button;
            // its state is recomputed from the first later change on.
            m_fixedOutputs.Model.Outputs.ListChanged += Outputs_ListChanged;
            m_optionalOutputs.Model.Outputs.ListChanged += Outputs_ListChanged;
            Size preferredSize = m_contentPanel.GetPreferredSize(new Size(800, 600));
            // Height adds 40 plus the button panel to the panel's preferred height, measured
            // against 800x600; the result is capped at 1024x800.
            base.Size = new Size(Math.Min(1024, preferredSize.Width), Math.Min(800, preferredSize.Height + 40 + base.ButtonPanel.Height));
            return true;
        }

        private void Outputs_ListChanged(object sender, ListChangedEventArgs e)
        {
            // An empty list counts as valid, so only invalid items in either list disable Ok.
            bool enabled = m_fixedOutputs.Model.Outputs.All((OutputItemModel output) => output.IsValid) && m_optionalOutputs.Model.Outputs.All((OutputItemModel output) => output.IsValid);
            base.ButtonPanel.FinishButton.Enabled = enabled;
        }

        internal Dictionary<string, OutputItemModel> GetOutputItemDictionary()
        {
            // Union drops items that compare equal; two distinct items with the same Id make
            // ToDictionary throw.
            return m_fixedOutputs.Model.Outputs.Union(m_optionalOutputs.Model.Outputs).ToDictionary((OutputItemModel item) => item.Id, (OutputItemModel item) => item);
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(1029);
            // Marking the event handled stops the default help handling.
            hevent.Handled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_contentPanel = new System.Windows.Forms.Panel();
            this.m_additionalInformationMessage = new System.Windows.Forms.Label();
            this.m_optionalOutputs = new calnera.analysisui.settings.OutputDefinitionControl();
            this.m_optionalLabel = new System.Windows.Forms.Label();
            this.m_fixedOutputs = new calnera.analysisui.settings.OutputDefinitionControl();
            this.m_fixedLabel = new System.Windows.Forms.Label();
            this.m_contentPanel.SuspendLayout();
            base.SuspendLayout();
            this.m_contentPanel.AutoScroll = true;
            this.m_contentPanel.AutoSize = true;
            this.m_contentPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_contentPanel.Controls.Add(this.m_additionalInformationMessage);
            this.m_contentPanel.Controls.Add(this.m_optionalOutputs);
            this.m_contentPanel.Controls.Add(this.m_optionalLabel);
            this.m_contentPanel.Controls.Add(this.m_fixedOutputs);
            this.m_contentPanel.Controls.Add(this.m_fixedLabel);
            this.m_contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_contentPanel.Location = new System.Drawing.Point(0, 67);
            this.m_contentPanel.Name = "m_contentPanel";
            this.m_contentPanel.Padding = new System.Windows.Forms.Padding(10, 10, 10, 0);
            this.m_contentPanel.Size = new System.Drawing.Size(800, 340);
            this.m_contentPanel.TabIndex = 0;
            this.m_additionalInformationMessage.AutoSize = true;
            this.m_additionalInformationMessage.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_additionalInformationMessage.Location = new System.Drawing.Point(10, 84);
            this.m_additionalInformationMessage.Name = "m_additionalInformationMessage";
            this.m_additionalInformationMessage.Padding = new System.Windows.Forms.Padding(0, 8, 0, 8);
            this.m_additionalInformationMessage.Size = new System.Drawing.Size(143, 21);
            this.m_additionalInformationMessage.TabIndex = 4;
            this.m_additionalInformationMessage.Text = "Additional output information.";
            this.m_optionalOutputs.AutoSize = true;
            this.m_optionalOutputs.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_optionalOutputs.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_optionalOutputs.Location = new System.Drawing.Point(10, 68);
            this.m_optionalOutputs.MinimumSize = new System.Drawing.Size(100, 0);
            this.m_optionalOutputs.Name = "m_optionalOutputs";
            this.m_optionalOutputs.Padding = new System.Windows.Forms.Padding(10, 0, 0, 16);
            this.m_optionalOutputs.Size = new System.Drawing.Size(780, 16);
            this.m_optionalOutputs.TabIndex = 3;
            this.m_optionalOutputs.VisualizeOptionalAsRemoval = false;
            this.m_optionalLabel.AutoSize = true;
            this.m_optionalLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_optionalLabel.Location = new System.Drawing.Point(10, 47);
            this.m_optionalLabel.Name = "m_optionalLabel";
            this.m_optionalLabel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.m_optionalLabel.Size = new System.Drawing.Size(127, 21);
            this.m_optionalLabel.TabIndex = 1;
            this.m_optionalLabel.Text = "Activate optional outputs:";
            this.m_fixedOutputs.AutoSize = true;
            this.m_fixedOutputs.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_fixedOutputs.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_fixedOutputs.Location = new System.Drawing.Point(10, 31);
            this.m_fixedOutputs.MinimumSize = new System.Drawing.Size(100, 0);
            this.m_fixedOutputs.Name = "m_fixedOutputs";
            this.m_fixedOutputs.Padding = new System.Windows.Forms.Padding(10, 0, 0, 16);
            this.m_fixedOutputs.Size = new System.Drawing.Size(780, 16);
            this.m_fixedOutputs.TabIndex = 2;
            this.m_fixedOutputs.VisualizeOptionalAsRemoval = false;
            this.m_fixedLabel.AutoSize = true;
            this.m_fixedLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_fixedLabel.Location = new System.Drawing.Point(10, 10);
            this.m_fixedLabel.Name = "m_fixedLabel";
            this.m_fixedLabel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.m_fixedLabel.Size = new System.Drawing.Size(73, 21);
            this.m_fixedLabel.TabIndex = 0;
            this.m_fixedLabel.Text = "Fixed outputs:";
            base.AcceptButton = null;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.CancelButton = null;
            base.ClientSize = new System.Drawing.Size(800, 450);
            base.Controls.Add(this.m_contentPanel);
            base.FinishButtonText = "&Ok";
            base.Name = "OutputConfigurationDialog";
            this.Text = "Configure Outputs";
            base.Controls.SetChildIndex(this.m_contentPanel, 0);
            this.m_contentPanel.ResumeLayout(false);
            this.m_contentPanel.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
