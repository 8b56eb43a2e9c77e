namespace BrowserControls.InputDialog
{
    partial class InputDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_textBox = new System.Windows.Forms.TextBox();
            this.m_label = new System.Windows.Forms.Label();
            this.content = new System.Windows.Forms.Panel();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            DialogButtonPanel buttonPanel = new DialogButtonPanel();
            this.content.SuspendLayout();
            buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_textBox
            // 
            this.m_textBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_textBox.Location = new System.Drawing.Point(30, 31);
            this.m_textBox.Name = "m_textBox";
            this.m_textBox.Size = new System.Drawing.Size(241, 20);
            this.m_textBox.TabIndex = 1;
            this.m_textBox.TextChanged += new System.EventHandler(this.handleInputTextChanged);
            // 
            // m_label
            // 
            this.m_label.AutoSize = true;
            this.m_label.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_label.Location = new System.Drawing.Point(30, 15);
            this.m_label.Name = "m_label";
            this.m_label.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.m_label.Size = new System.Drawing.Size(56, 16);
            this.m_label.TabIndex = 0;
            this.m_label.Text = "Instruction";
            // 
            // content
            // 
            this.content.Controls.Add(this.m_textBox);
            this.content.Controls.Add(this.m_label);
            this.content.Dock = System.Windows.Forms.DockStyle.Fill;
            this.content.Location = new System.Drawing.Point(0, 0);
            this.content.Name = "content";
            this.content.Padding = new System.Windows.Forms.Padding(30, 15, 45, 15);
            this.content.Size = new System.Drawing.Size(316, 112);
            this.content.TabIndex = 5;
            // 
            // m_okButton
            // 
            this.m_okButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Location = new System.Drawing.Point(135, 10);
            this.m_okButton.Margin = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(75, 23);
            this.m_okButton.TabIndex = 2;
            this.m_okButton.Text = "OK";
            this.m_okButton.UseVisualStyleBackColor = true;
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(218, 10);
            this.m_cancelButton.Margin = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_cancelButton.TabIndex = 3;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // buttonPanel
            // 
            buttonPanel.Controls.Add(this.m_cancelButton);
            buttonPanel.Controls.Add(this.m_okButton);
            buttonPanel.Location = new System.Drawing.Point(0, 69);
            buttonPanel.Name = "buttonPanel";
            buttonPanel.Size = new System.Drawing.Size(316, 43);
            buttonPanel.TabIndex = 6;
            // 
            // InputDialog
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(316, 112);
            this.Controls.Add(buttonPanel);
            this.Controls.Add(this.content);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InputDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "InputDialog";
            this.content.ResumeLayout(false);
            this.content.PerformLayout();
            buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.TextBox m_textBox;
        private System.Windows.Forms.Label m_label;
        private System.Windows.Forms.Panel content;
    }
}
