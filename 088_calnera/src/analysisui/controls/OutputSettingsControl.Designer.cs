namespace calnera.analysisui.controls
{
    partial class OutputSettingsControl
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_outputLabel = new System.Windows.Forms.Label();
            this.m_outputControl = new calnera.analysisui.settings.OutputDefinitionControl();
            this.SuspendLayout();
            // 
            // m_outputLabel
            // 
            this.m_outputLabel.AutoSize = true;
            this.m_outputLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_outputLabel.Location = new System.Drawing.Point(7, 0);
            this.m_outputLabel.Name = "m_outputLabel";
            this.m_outputLabel.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.m_outputLabel.Size = new System.Drawing.Size(47, 18);
            this.m_outputLabel.TabIndex = 0;
            this.m_outputLabel.Text = "Outputs:";
            // 
            // m_outputControl
            // 
            this.m_outputControl.AutoSize = true;
            this.m_outputControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_outputControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_outputControl.Location = new System.Drawing.Point(54, 0);
            this.m_outputControl.MinimumSize = new System.Drawing.Size(100, 0);
            this.m_outputControl.Name = "m_outputControl";
            this.m_outputControl.Size = new System.Drawing.Size(100, 150);
            this.m_outputControl.TabIndex = 1;
            this.m_outputControl.VisualizeOptionalAsRemoval = false;
            // 
            // OutputSettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_outputControl);
            this.Controls.Add(this.m_outputLabel);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "OutputSettingsControl";
            this.Padding = new System.Windows.Forms.Padding(7, 0, 8, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label m_outputLabel;
        private calnera.analysisui.settings.OutputDefinitionControl m_outputControl;
    }
}
