using System.ComponentModel;

namespace calnera.browser
{
    partial class AuditTrailExportDialog
    {
        private IContainer components = null;
        private System.Windows.Forms.CheckBox m_userNameCheck;
        private System.Windows.Forms.CheckBox m_entryTimeCheck;
        private System.Windows.Forms.CheckBox m_detailsCheck;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button m_browseButton;
        private System.Windows.Forms.TextBox m_fileNameTextbox;
        private System.Windows.Forms.BindingSource auditTrailExportSettingsBindingSource;
        private System.Windows.Forms.CheckBox checkBox1;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            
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
            this.m_userNameCheck = new System.Windows.Forms.CheckBox();
            this.auditTrailExportSettingsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.m_entryTimeCheck = new System.Windows.Forms.CheckBox();
            this.m_detailsCheck = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_browseButton = new System.Windows.Forms.Button();
            this.m_fileNameTextbox = new System.Windows.Forms.TextBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.auditTrailExportSettingsBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // m_userNameCheck
            // 
            this.m_userNameCheck.AutoSize = true;
            this.m_userNameCheck.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.auditTrailExportSettingsBindingSource, "ExportUserName", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_userNameCheck.Location = new System.Drawing.Point(12, 79);
            this.m_userNameCheck.Name = "m_userNameCheck";
            this.m_userNameCheck.Size = new System.Drawing.Size(77, 17);
            this.m_userNameCheck.TabIndex = 0;
            this.m_userNameCheck.Text = "User name";
            this.m_userNameCheck.UseVisualStyleBackColor = true;
            // 
            // auditTrailExportSettingsBindingSource
            // 
            this.auditTrailExportSettingsBindingSource.DataSource = typeof(metadataviewer.AuditTrailExportSettings);
            // 
            // m_entryTimeCheck
            // 
            this.m_entryTimeCheck.AutoSize = true;
            this.m_entryTimeCheck.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.auditTrailExportSettingsBindingSource, "ExportTime", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_entryTimeCheck.Location = new System.Drawing.Point(12, 102);
            this.m_entryTimeCheck.Name = "m_entryTimeCheck";
            this.m_entryTimeCheck.Size = new System.Drawing.Size(72, 17);
            this.m_entryTimeCheck.TabIndex = 1;
            this.m_entryTimeCheck.Text = "Entry time";
            this.m_entryTimeCheck.UseVisualStyleBackColor = true;
            // 
            // m_detailsCheck
            // 
            this.m_detailsCheck.AutoSize = true;
            this.m_detailsCheck.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.auditTrailExportSettingsBindingSource, "ExportDetails", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_detailsCheck.Location = new System.Drawing.Point(12, 125);
            this.m_detailsCheck.Name = "m_detailsCheck";
            this.m_detailsCheck.Size = new System.Drawing.Size(196, 17);
            this.m_detailsCheck.TabIndex = 2;
            this.m_detailsCheck.Text = "Details (parameter, changed values)";
            this.m_detailsCheck.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 161);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "File name:";
            // 
            // m_browseButton
            // 
            this.m_browseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.m_browseButton.AutoSize = true;
            this.m_browseButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_browseButton.Location = new System.Drawing.Point(382, 175);
            this.m_browseButton.Name = "m_browseButton";
            this.m_browseButton.Size = new System.Drawing.Size(26, 23);
            this.m_browseButton.TabIndex = 6;
            this.m_browseButton.Text = "...";
            this.m_browseButton.UseVisualStyleBackColor = true;
            // 
            // m_fileNameTextbox
            // 
            this.m_fileNameTextbox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_fileNameTextbox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.auditTrailExportSettingsBindingSource, "TargetFileName", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_fileNameTextbox.Location = new System.Drawing.Point(12, 177);
            this.m_fileNameTextbox.Name = "m_fileNameTextbox";
            this.m_fileNameTextbox.Size = new System.Drawing.Size(364, 20);
            this.m_fileNameTextbox.TabIndex = 7;
            this.m_fileNameTextbox.TextChanged += new System.EventHandler(this.OnFileNameChanged);
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.auditTrailExportSettingsBindingSource, "OpenResult", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.checkBox1.Location = new System.Drawing.Point(12, 204);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(124, 17);
            this.checkBox1.TabIndex = 8;
            this.checkBox1.Text = "Open file after export";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // AuditTrailExportDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(420, 273);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.m_fileNameTextbox);
            this.Controls.Add(this.m_browseButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_detailsCheck);
            this.Controls.Add(this.m_entryTimeCheck);
            this.Controls.Add(this.m_userNameCheck);
            this.FinishButtonText = "&Export";
            this.InfoHeader = "Audit Trail Export";
            this.InfoMessage = "Specify export parameters and location.";
            this.Name = "AuditTrailExportDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Audit Trail Export";
            this.Controls.SetChildIndex(this.m_userNameCheck, 0);
            this.Controls.SetChildIndex(this.m_entryTimeCheck, 0);
            this.Controls.SetChildIndex(this.m_detailsCheck, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.m_browseButton, 0);
            this.Controls.SetChildIndex(this.m_fileNameTextbox, 0);
            this.Controls.SetChildIndex(this.checkBox1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.auditTrailExportSettingsBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        
        #endregion
    }
}
