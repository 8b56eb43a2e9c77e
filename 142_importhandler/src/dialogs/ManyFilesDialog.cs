/*
 * Shows a fixed-size modal dialog asking whether all files share one structure. Yes, No and Cancel
 * each set the matching DialogResult, which the caller reads from ShowDialog. Enter chooses No,
 * Escape chooses Cancel, and F1 opens context help.
 */
using System;
using System.Windows.Forms;
using BrowserControls;

namespace importhandler.dialogs
{
    public class ManyFilesDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private MainInstruction m_mainInstruction;
        private Label m_description;
        private Button cancelButton;
        private Button yesButton;
        private Button noButton;

        public ManyFilesDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaces the default explanatory text shown under the main instruction.
        /// </summary>
        public String Description
        {
            get { return m_description.Text; }
            set { m_description.Text = value; }
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(ContextHelp.ManyFilesDialog);
            // Marks the request handled so it is not passed on to parent controls.
            hevent.Handled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_mainInstruction = new MainInstruction();
            this.yesButton = new Button();
            this.cancelButton = new Button();
            this.noButton = new Button();
            this.m_description = new Label();
            DialogButtonPanel buttonPanel = new DialogButtonPanel();
            TableLayoutPanel contentPanel = new TableLayoutPanel();
            buttonPanel.SuspendLayout();
            contentPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // mainInstruction
            //
            this.m_mainInstruction.AutoSize = true;
            this.m_mainInstruction.Dock = DockStyle.Top;
            this.m_mainInstruction.Location = new System.Drawing.Point(43, 20);
            this.m_mainInstruction.Name = "m_mainInstruction";
            this.m_mainInstruction.Padding = new Padding(0, 0, 0, 10);
            this.m_mainInstruction.Size = new System.Drawing.Size(381, 31);
            this.m_mainInstruction.TabIndex = 0;
            this.m_mainInstruction.Text = "Assume same structure for all files?";
            //
            // yesButton
            //
            this.yesButton.Anchor = AnchorStyles.Right;
            this.yesButton.DialogResult = DialogResult.Yes;
            this.yesButton.Location = new System.Drawing.Point(203, 10);
            this.yesButton.Margin = new Padding(8, 3, 8, 3);
            this.yesButton.Name = "yesButton";
            this.yesButton.Size = new System.Drawing.Size(75, 23);
            this.yesButton.TabIndex = 0;
            this.yesButton.Text = "Yes";
            this.yesButton.UseVisualStyleBackColor = true;
            //
            // cancelButton
            //
            this.cancelButton.Anchor = AnchorStyles.Right;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(369, 10);
            this.cancelButton.Margin = new Padding(8, 3, 8, 3);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            //
            // buttonPanel
            //
            buttonPanel.Controls.Add(this.cancelButton);
            buttonPanel.Controls.Add(this.noButton);
            buttonPanel.Controls.Add(this.yesButton);
            buttonPanel.Location = new System.Drawing.Point(0, 111);
            buttonPanel.Name = "buttonPanel";
            buttonPanel.Size = new System.Drawing.Size(467, 43);
            buttonPanel.TabIndex = 0;
            //
            // noButton
            //
            this.noButton.Anchor = AnchorStyles.Right;
            this.noButton.DialogResult = DialogResult.No;
            this.noButton.Location = new System.Drawing.Point(286, 10);
            this.noButton.Margin = new Padding(8, 3, 8, 3);
            this.noButton.Name = "noButton";
            this.noButton.Size = new System.Drawing.Size(75, 23);
            this.noButton.TabIndex = 2;
            this.noButton.Text = "No";
            this.noButton.UseVisualStyleBackColor = true;
            //
            // contentPanel
            //
            contentPanel.BackColor = System.Drawing.SystemColors.Window;
            contentPanel.ColumnCount = 1;
            contentPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            contentPanel.Controls.Add(this.m_mainInstruction, 0, 0);
            contentPanel.Controls.Add(this.m_description, 0, 2);
            contentPanel.Dock = DockStyle.Fill;
            contentPanel.Location = new System.Drawing.Point(0, 0);
            contentPanel.Name = "contentPanel";
            contentPanel.Padding = new Padding(40, 20, 40, 20);
            contentPanel.RowCount = 3;
            contentPanel.RowStyles.Add(new RowStyle());
            contentPanel.RowStyles.Add(new RowStyle());
            contentPanel.RowStyles.Add(new RowStyle());
            contentPanel.Size = new System.Drawing.Size(467, 111);
            contentPanel.TabIndex = 1;
            //
            // m_description
            //
            this.m_description.AutoSize = true;
            this.m_description.Location = new System.Drawing.Point(43, 51);
            this.m_description.Name = "m_description";
            this.m_description.Size = new System.Drawing.Size(379, 26);
            this.m_description.TabIndex = 1;
            this.m_description.Text = "Analyzing many files can take a long time. You can speed up the process if you k" +
            "now that all files have the same structure.";
            //
            // ManyFilesDialog
            //
            this.AcceptButton = this.noButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(467, 154);
            this.Controls.Add(contentPanel);
            this.Controls.Add(buttonPanel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManyFilesDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Import files";
            buttonPanel.ResumeLayout(false);
            contentPanel.ResumeLayout(false);
            contentPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
