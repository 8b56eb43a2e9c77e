namespace BrowserControls
{
    partial class MessageBox
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.Button m_noButton;
        private System.Windows.Forms.Button m_yesButton;
        private System.Windows.Forms.TableLayoutPanel m_tableLayout;
        private System.Windows.Forms.PictureBox m_iconBox;
        private MainInstruction m_mainInstruction;
        private DialogButtonPanel dialogButtonPanel1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.CheckBox m_askAgainCheck;
        private System.Windows.Forms.Label m_additionalTextLabel;
        private System.Windows.Forms.Button m_ignoreButton;
        private System.Windows.Forms.Button m_retryButton;
        private System.Windows.Forms.Button m_abortButton;
        private ContextHelpProvider contextHelpProvider;
        private System.Windows.Forms.LinkLabel helpLabel;
        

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
            this.components = new System.ComponentModel.Container();
            this.m_tableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_iconBox = new System.Windows.Forms.PictureBox();
            this.m_askAgainCheck = new System.Windows.Forms.CheckBox();
            this.m_additionalTextLabel = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.m_yesButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.dialogButtonPanel1 = new BrowserControls.DialogButtonPanel();
            this.helpLabel = new System.Windows.Forms.LinkLabel();
            this.m_abortButton = new System.Windows.Forms.Button();
            this.m_retryButton = new System.Windows.Forms.Button();
            this.m_ignoreButton = new System.Windows.Forms.Button();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_noButton = new System.Windows.Forms.Button();
            this.m_mainInstruction = new BrowserControls.MainInstruction();
            this.contextHelpProvider = new BrowserControls.ContextHelpProvider(this.components);
            this.m_tableLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_iconBox)).BeginInit();
            this.dialogButtonPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tableLayout
            // 
            this.m_tableLayout.AutoSize = true;
            this.m_tableLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tableLayout.BackColor = System.Drawing.SystemColors.Window;
            this.m_tableLayout.ColumnCount = 2;
            this.m_tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tableLayout.Controls.Add(this.m_iconBox, 0, 0);
            this.m_tableLayout.Controls.Add(this.m_mainInstruction, 1, 0);
            this.m_tableLayout.Controls.Add(this.m_askAgainCheck, 1, 2);
            this.m_tableLayout.Controls.Add(this.m_additionalTextLabel, 1, 1);
            this.m_tableLayout.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_tableLayout.Location = new System.Drawing.Point(0, 0);
            this.m_tableLayout.Name = "m_tableLayout";
            this.m_tableLayout.RowCount = 3;
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayout.Size = new System.Drawing.Size(694, 138);
            this.m_tableLayout.TabIndex = 2;
            // 
            // m_iconBox
            // 
            this.m_iconBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_iconBox.Location = new System.Drawing.Point(10, 33);
            this.m_iconBox.Margin = new System.Windows.Forms.Padding(10, 10, 3, 10);
            this.m_iconBox.Name = "m_iconBox";
            this.m_iconBox.Size = new System.Drawing.Size(16, 16);
            this.m_iconBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.m_iconBox.TabIndex = 1;
            this.m_iconBox.TabStop = false;
            // 
            // m_askAgainCheck
            // 
            this.m_askAgainCheck.AutoSize = true;
            this.m_askAgainCheck.Location = new System.Drawing.Point(36, 111);
            this.m_askAgainCheck.Margin = new System.Windows.Forms.Padding(7, 5, 3, 10);
            this.m_askAgainCheck.Name = "m_askAgainCheck";
            this.m_askAgainCheck.Size = new System.Drawing.Size(100, 17);
            this.m_askAgainCheck.TabIndex = 2;
            this.m_askAgainCheck.Text = "Don\'t ask again";
            this.m_askAgainCheck.UseVisualStyleBackColor = true;
            this.m_askAgainCheck.Visible = false;
            // 
            // m_additionalTextLabel
            // 
            this.m_additionalTextLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_additionalTextLabel.AutoSize = true;
            this.m_additionalTextLabel.Location = new System.Drawing.Point(33, 83);
            this.m_additionalTextLabel.Margin = new System.Windows.Forms.Padding(4, 0, 3, 10);
            this.m_additionalTextLabel.Name = "m_additionalTextLabel";
            this.m_additionalTextLabel.Size = new System.Drawing.Size(658, 13);
            this.m_additionalTextLabel.TabIndex = 1;
            this.m_additionalTextLabel.Text = "additional text";
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.AutoSize = true;
            this.button1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.button1.Location = new System.Drawing.Point(170, 10);
            this.button1.MinimumSize = new System.Drawing.Size(70, 0);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(70, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "Yes";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // m_yesButton
            // 
            this.m_yesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_yesButton.AutoSize = true;
            this.m_yesButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_yesButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.m_yesButton.Location = new System.Drawing.Point(152, 10);
            this.m_yesButton.Margin = new System.Windows.Forms.Padding(7, 3, 3, 3);
            this.m_yesButton.MinimumSize = new System.Drawing.Size(70, 0);
            this.m_yesButton.Name = "m_yesButton";
            this.m_yesButton.Size = new System.Drawing.Size(70, 23);
            this.m_yesButton.TabIndex = 4;
            this.m_yesButton.Text = "Yes";
            this.m_yesButton.UseVisualStyleBackColor = true;
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_cancelButton.AutoSize = true;
            this.m_cancelButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(537, 10);
            this.m_cancelButton.Margin = new System.Windows.Forms.Padding(7, 3, 3, 3);
            this.m_cancelButton.MinimumSize = new System.Drawing.Size(70, 0);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(70, 23);
            this.m_cancelButton.TabIndex = 9;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // dialogButtonPanel1
            // 
            this.dialogButtonPanel1.Controls.Add(this.helpLabel);
            this.dialogButtonPanel1.Controls.Add(this.m_abortButton);
            this.dialogButtonPanel1.Controls.Add(this.m_cancelButton);
            this.dialogButtonPanel1.Controls.Add(this.m_retryButton);
            this.dialogButtonPanel1.Controls.Add(this.m_ignoreButton);
            this.dialogButtonPanel1.Controls.Add(this.m_okButton);
            this.dialogButtonPanel1.Controls.Add(this.m_noButton);
            this.dialogButtonPanel1.Controls.Add(this.m_yesButton);
            this.dialogButtonPanel1.Location = new System.Drawing.Point(0, 141);
            this.dialogButtonPanel1.Name = "dialogButtonPanel1";
            this.dialogButtonPanel1.Padding = new System.Windows.Forms.Padding(23, 10, 10, 10);
            this.dialogButtonPanel1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.dialogButtonPanel1.Size = new System.Drawing.Size(694, 43);
            this.dialogButtonPanel1.TabIndex = 3;
            // 
            // helpLabel
            // 
            this.helpLabel.AutoSize = true;
            this.helpLabel.Location = new System.Drawing.Point(23, 10);
            this.helpLabel.Name = "helpLabel";
            this.helpLabel.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.helpLabel.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.helpLabel.Size = new System.Drawing.Size(66, 18);
            this.helpLabel.TabIndex = 3;
            this.helpLabel.TabStop = true;
            this.helpLabel.Text = "Show help...";
            this.helpLabel.Visible = false;
            this.helpLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.helpLabel_LinkClicked);
            // 
            // m_abortButton
            // 
            this.m_abortButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_abortButton.AutoSize = true;
            this.m_abortButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_abortButton.DialogResult = System.Windows.Forms.DialogResult.Abort;
            this.m_abortButton.Location = new System.Drawing.Point(614, 10);
            this.m_abortButton.Margin = new System.Windows.Forms.Padding(7, 3, 3, 3);
            this.m_abortButton.MinimumSize = new System.Drawing.Size(70, 0);
            this.m_abortButton.Name = "m_abortButton";
            this.m_abortButton.Size = new System.Drawing.Size(70, 23);
            this.m_abortButton.TabIndex = 10;
            this.m_abortButton.Text = "Abort";
            this.m_abortButton.UseVisualStyleBackColor = true;
            // 
            // m_retryButton
            // 
            this.m_retryButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_retryButton.AutoSize = true;
            this.m_retryButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_retryButton.DialogResult = System.Windows.Forms.DialogResult.Retry;
            this.m_retryButton.Location = new System.Drawing.Point(460, 10);
            this.m_retryButton.Margin = new System.Windows.Forms.Padding(7, 3, 3, 3);
            this.m_retryButton.MinimumSize = new System.Drawing.Size(70, 0);
            this.m_retryButton.Name = "m_retryButton";
            this.m_retryButton.Size = new System.Drawing.Size(70, 23);
            this.m_retryButton.TabIndex = 8;
            this.m_retryButton.Text = "Retry";
            this.m_retryButton.UseVisualStyleBackColor = true;
            // 
            // m_ignoreButton
            // 
            this.m_ignoreButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ignoreButton.AutoSize = true;
            this.m_ignoreButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_ignoreButton.DialogResult = System.Windows.Forms.DialogResult.Ignore;
            this.m_ignoreButton.Location = new System.Drawing.Point(383, 10);
            this.m_ignoreButton.Margin = new System.Windows.Forms.Padding(7, 3, 3, 3);
            this.m_ignoreButton.MinimumSize = new System.Drawing.Size(70, 0);
            this.m_ignoreButton.Name = "m_ignoreButton";
            this.m_ignoreButton.Size = new System.Drawing.Size(70, 23);
            this.m_ignoreButton.TabIndex = 7;
            this.m_ignoreButton.Text = "Ignore";
            this.m_ignoreButton.UseVisualStyleBackColor = true;
            // 
            // m_okButton
            // 
            this.m_okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_okButton.AutoSize = true;
            this.m_okButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Location = new System.Drawing.Point(306, 10);
            this.m_okButton.Margin = new System.Windows.Forms.Padding(7, 3, 3, 3);
            this.m_okButton.MinimumSize = new System.Drawing.Size(70, 0);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(70, 23);
            this.m_okButton.TabIndex = 6;
            this.m_okButton.Text = "OK";
            this.m_okButton.UseVisualStyleBackColor = true;
            // 
            // m_noButton
            // 
            this.m_noButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_noButton.AutoSize = true;
            this.m_noButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_noButton.DialogResult = System.Windows.Forms.DialogResult.No;
            this.m_noButton.Location = new System.Drawing.Point(229, 10);
            this.m_noButton.Margin = new System.Windows.Forms.Padding(7, 3, 3, 3);
            this.m_noButton.MinimumSize = new System.Drawing.Size(70, 0);
            this.m_noButton.Name = "m_noButton";
            this.m_noButton.Size = new System.Drawing.Size(70, 23);
            this.m_noButton.TabIndex = 5;
            this.m_noButton.Text = "No";
            this.m_noButton.UseVisualStyleBackColor = true;
            // 
            // m_mainInstruction
            // 
            this.m_mainInstruction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_mainInstruction.AutoSize = true;
            this.m_mainInstruction.Location = new System.Drawing.Point(32, 10);
            this.m_mainInstruction.Margin = new System.Windows.Forms.Padding(3, 10, 3, 10);
            this.m_mainInstruction.Name = "m_mainInstruction";
            this.m_mainInstruction.Size = new System.Drawing.Size(659, 63);
            this.m_mainInstruction.TabIndex = 0;
            this.m_mainInstruction.Text = "MainInstruction MainInstructionMainInstructionMainInstructionMainInstructionMainIn" +
    "structionMainInstruction";
            this.m_mainInstruction.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // MessageBox
            // 
            this.AcceptButton = this.m_yesButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(694, 184);
            this.Controls.Add(this.dialogButtonPanel1);
            this.Controls.Add(this.m_tableLayout);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(420, 100);
            this.Name = "MessageBox";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "window title";
            this.m_tableLayout.ResumeLayout(false);
            this.m_tableLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_iconBox)).EndInit();
            this.dialogButtonPanel1.ResumeLayout(false);
            this.dialogButtonPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
