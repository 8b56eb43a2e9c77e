namespace BrowserControls.SplitControl {
	partial class SplitControl {
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			disposeSubPanels();
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.m_contentPanel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// m_contentPanel
			// 
			this.m_contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_contentPanel.Location = new System.Drawing.Point(0, 0);
			this.m_contentPanel.Name = "m_contentPanel";
			this.m_contentPanel.Size = new System.Drawing.Size(150, 150);
			this.m_contentPanel.TabIndex = 0;
			this.m_contentPanel.MouseLeave += new System.EventHandler(this.m_contentPanel_MouseLeave);
			this.m_contentPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.m_contentPanel_MouseMove);
			this.m_contentPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_contentPanel_MouseDown);
			this.m_contentPanel.Resize += new System.EventHandler(this.m_contentPanel_Resize);
			this.m_contentPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_contentPanel_MouseUp);
			// 
			// SplitControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_contentPanel);
			this.Name = "SplitControl";
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Panel m_contentPanel;
	}
}
