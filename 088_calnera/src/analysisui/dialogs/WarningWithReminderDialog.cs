/*
 * WinForms warning dialog built on WizardDialog that shows one of two fixed messages about
 * analysis results not being kept, with a check box the caller reads back to decide whether to
 * warn again. The wizard's info panel is hidden and its Finish button serves as OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrowserControls;

namespace calnera.analysisui.dialogs
{
    public class WarningWithReminderDialog : WizardDialog
    {
        private IContainer components;
        private CheckBox m_notShowAgainCheckBox;
        private RichTextBox m_warningTextBox;
        private Panel panel1;

        /// <summary>
        /// Enter triggers the Finish button, which closes with an OK result, and Escape triggers
        /// the cancel button.
        /// </summary>
        public WarningWithReminderDialog()
        {
            this.InitializeComponent();
            this.InfoPanel.Visible = false;
            this.CancelButton = this.ButtonPanel.CancelButton;
            this.AcceptButton = this.ButtonPanel.FinishButton;
            this.AcceptButton.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Inverts the check box: ShowAgain is true while "Do not show this warning again" is
        /// unchecked, and setting it updates the box.
        /// </summary>
        public bool ShowAgain
        {
            get => !this.m_notShowAgainCheckBox.Checked;
            set => this.m_notShowAgainCheckBox.Checked = !value;
        }

        /// <summary>
        /// Write-only: true selects the text about image processing results that are neither stored
        /// nor used, false the text about generated objects that are neither stored nor exported.
        /// </summary>
        public bool VoxelWarning
        {
            set
            {
                ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(WarningWithReminderDialog));
                if (value)
                {
                    this.m_warningTextBox.Text = "The selected analysis pipline contains image processing operations but neither stores nor utilize the results." + Environment.NewLine + Environment.NewLine + "You can modify the settings of the Result Storages or add a create object operation." + Environment.NewLine + Environment.NewLine + "Do you still want to proceed?";
                }
                else
                {
                    this.m_warningTextBox.Text = "The analysis pipeline generates objects but neither stores nor exports the results." + Environment.NewLine + Environment.NewLine + "You can modify the settings of the Store Objects operation or add an export operation." + Environment.NewLine + Environment.NewLine + "Do you still want to proceed?";
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the text panel above the check box in a fixed 376 by 171 client area; each
        /// SetChildIndex to 0 brings that control to the front, the panel last.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(WarningWithReminderDialog));
            this.m_notShowAgainCheckBox = new CheckBox();
            this.m_warningTextBox = new RichTextBox();
            this.panel1 = new Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            this.m_notShowAgainCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.m_notShowAgainCheckBox.AutoSize = true;
            this.m_notShowAgainCheckBox.Location = new Point(7, 141);
            this.m_notShowAgainCheckBox.Name = "m_notShowAgainCheckBox";
            this.m_notShowAgainCheckBox.Size = new Size(174, 17);
            this.m_notShowAgainCheckBox.TabIndex = 5;
            this.m_notShowAgainCheckBox.Text = "Do not show this warning again";
            this.m_notShowAgainCheckBox.UseVisualStyleBackColor = true;
            this.m_warningTextBox.BorderStyle = BorderStyle.None;
            this.m_warningTextBox.Dock = DockStyle.Fill;
            this.m_warningTextBox.Location = new Point(15, 15);
            this.m_warningTextBox.Name = "m_warningTextBox";
            this.m_warningTextBox.Size = new Size(346, 98);
            this.m_warningTextBox.TabIndex = 6;
            this.m_warningTextBox.Text = componentResourceManager.GetString("m_warningTextBox.Text");
            this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panel1.BackColor = SystemColors.Window;
            this.panel1.Controls.Add((Control)this.m_warningTextBox);
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new Padding(15);
            this.panel1.Size = new Size(376, 128);
            this.panel1.TabIndex = 7;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(376, 171);
            this.Controls.Add((Control)this.panel1);
            this.Controls.Add((Control)this.m_notShowAgainCheckBox);
            this.FinishButtonText = "OK";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.InfoHeader = "";
            this.InfoMessage = "";
            this.Name = nameof(WarningWithReminderDialog);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Results will not be stored";
            this.TopMost = true;
            this.Controls.SetChildIndex((Control)this.m_notShowAgainCheckBox, 0);
            this.Controls.SetChildIndex((Control)this.panel1, 0);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
