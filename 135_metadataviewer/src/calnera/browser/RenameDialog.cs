/*
 * Dialog that edits one name in a text box, with a caption built from WhatToRename. Enter accepts
 * through the OK button and Escape cancels.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.browser
{
    public class RenameDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private TextBox m_nameTextBox;

        public RenameDialog()
        {
            InitializeComponent();
        }

        protected override void OnHelpRequested(HelpEventArgs args)
        {
            // avoid that the DesignerForm gets that help
            args.Handled = true;
        }

        /// <summary>
        /// Hides the inherited Form.Name, so code that holds a RenameDialog reads and writes the
        /// text box contents instead.
        /// </summary>
        public string Name
        {
            get { return m_nameTextBox.Text; }
            set { m_nameTextBox.Text = value; }
        }

        public string WhatToRename
        {
            // Write-only; passing "file" sets the caption to "Rename file".
            set { Text = "Rename " + value; }
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.m_nameTextBox = new System.Windows.Forms.TextBox();
            BrowserControls.MainInstruction mainInstruction = new BrowserControls.MainInstruction();
            BrowserControls.DialogButtonPanel okDialogButtonPanel = new BrowserControls.DialogButtonPanel();
            Button cancelButton = new Button();
            Button okButton = new Button();
            okDialogButtonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainInstruction
            // 
            mainInstruction.AutoSize = true;
            mainInstruction.Location = new System.Drawing.Point(13, 6);
            mainInstruction.Name = "mainInstruction";
            mainInstruction.Size = new System.Drawing.Size(108, 13);
            mainInstruction.TabIndex = 3;
            mainInstruction.Text = "Enter the new name.";
            // 
            // okDialogButtonPanel
            // 
            okDialogButtonPanel.Controls.Add(cancelButton);
            okDialogButtonPanel.Controls.Add(okButton);
            okDialogButtonPanel.Location = new System.Drawing.Point(0, 87);
            okDialogButtonPanel.Name = "dialogButtonPanel";
            okDialogButtonPanel.Size = new System.Drawing.Size(422, 43);
            okDialogButtonPanel.TabIndex = 2;
            // 
            // cancelButton
            // 
            cancelButton.Anchor = AnchorStyles.Right;
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(324, 10);
            cancelButton.Margin = new System.Windows.Forms.Padding(8);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 2;
            cancelButton.Text = "Cancel";
            // 
            // okButton
            // 
            okButton.Anchor = AnchorStyles.Right;
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            okButton.Location = new System.Drawing.Point(241, 10);
            okButton.Margin = new System.Windows.Forms.Padding(8);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 1;
            okButton.Text = "OK";
            // 
            // m_nameTextBox
            // 
            this.m_nameTextBox.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right))));
            this.m_nameTextBox.Location = new System.Drawing.Point(16, 34);
            this.m_nameTextBox.Name = "m_nameTextBox";
            this.m_nameTextBox.Size = new System.Drawing.Size(383, 20);
            this.m_nameTextBox.TabIndex = 0;
            // 
            // RenameDialog
            // 
            this.AcceptButton = okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = cancelButton;
            this.ClientSize = new System.Drawing.Size(422, 130);
            this.Controls.Add(this.m_nameTextBox);
            this.Controls.Add(mainInstruction);
            this.Controls.Add(okDialogButtonPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RenameDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Rename";
            okDialogButtonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
