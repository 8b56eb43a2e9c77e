namespace calnera.analysis.imagefilter.ui.background
{
	partial class ChannelSettingsControl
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
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			BrowserControls.SegmentedControl.Segment segment1 = new BrowserControls.SegmentedControl.Segment();
			BrowserControls.SegmentedControl.Segment segment2 = new BrowserControls.SegmentedControl.Segment();
			BrowserControls.SegmentedControl.Segment segment3 = new BrowserControls.SegmentedControl.Segment();
			this.m_tablelayout = new System.Windows.Forms.TableLayoutPanel();
			this.m_actionLabel = new System.Windows.Forms.Label();
			this.m_thresholdLabel = new System.Windows.Forms.Label();
			this.m_sigmaLabel = new System.Windows.Forms.Label();
			this.m_actions = new BrowserControls.SegmentedControl.SegmentedControl();
			this.m_threshold = new System.Windows.Forms.NumericUpDown();
			this.m_sigma = new calnera.shareui.controls.UnitTextBox();
			this.m_tablelayout.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_threshold)).BeginInit();
			this.SuspendLayout();
			// 
			// m_tablelayout
			// 
			this.m_tablelayout.ColumnCount = 2;
			this.m_tablelayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 103F));
			this.m_tablelayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.m_tablelayout.Controls.Add(this.m_actionLabel, 0, 0);
			this.m_tablelayout.Controls.Add(this.m_thresholdLabel, 0, 1);
			this.m_tablelayout.Controls.Add(this.m_sigmaLabel, 0, 2);
			this.m_tablelayout.Controls.Add(this.m_actions, 1, 0);
			this.m_tablelayout.Controls.Add(this.m_threshold, 1, 1);
			this.m_tablelayout.Controls.Add(this.m_sigma, 1, 2);
			this.m_tablelayout.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_tablelayout.Location = new System.Drawing.Point(0, 0);
			this.m_tablelayout.Name = "m_tablelayout";
			this.m_tablelayout.RowCount = 4;
			this.m_tablelayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_tablelayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_tablelayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_tablelayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.m_tablelayout.Size = new System.Drawing.Size(300, 80);
			this.m_tablelayout.TabIndex = 2;
			// 
			// m_actionLabel
			// 
			this.m_actionLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.m_actionLabel.AutoSize = true;
			this.m_actionLabel.Location = new System.Drawing.Point(3, 6);
			this.m_actionLabel.Name = "m_actionLabel";
			this.m_actionLabel.Size = new System.Drawing.Size(40, 13);
			this.m_actionLabel.TabIndex = 4;
			this.m_actionLabel.Text = "Action:";
			// 
			// m_thresholdLabel
			// 
			this.m_thresholdLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.m_thresholdLabel.AutoSize = true;
			this.m_thresholdLabel.Location = new System.Drawing.Point(3, 32);
			this.m_thresholdLabel.Name = "m_thresholdLabel";
			this.m_thresholdLabel.Size = new System.Drawing.Size(95, 13);
			this.m_thresholdLabel.TabIndex = 4;
			this.m_thresholdLabel.Text = "Custom Threshold:";
			// 
			// m_sigmaLabel
			// 
			this.m_sigmaLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.m_sigmaLabel.AutoSize = true;
			this.m_sigmaLabel.Location = new System.Drawing.Point(3, 59);
			this.m_sigmaLabel.Name = "m_sigmaLabel";
			this.m_sigmaLabel.Size = new System.Drawing.Size(52, 13);
			this.m_sigmaLabel.TabIndex = 4;
			this.m_sigmaLabel.Text = "Diameter:";
			// 
			// m_actions
			// 
			this.m_actions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.m_actions.Centered = false;
			this.m_actions.Location = new System.Drawing.Point(106, 3);
			this.m_actions.Name = "m_actions";
			segment1.Label = "Subtract";
			segment1.Width = 60;
			segment2.Label = "Keep";
			segment2.Width = 60;
			segment3.Label = "Skip";
			segment3.Width = 60;
			this.m_actions.Segments.Add(segment1);
			this.m_actions.Segments.Add(segment2);
			this.m_actions.Segments.Add(segment3);
			this.m_actions.SelectedIndex = 0;
			this.m_actions.Size = new System.Drawing.Size(191, 20);
			this.m_actions.TabIndex = 11;
			this.m_actions.Text = "m_action";
			// 
			// m_threshold
			// 
			this.m_threshold.DecimalPlaces = 2;
			this.m_threshold.Location = new System.Drawing.Point(106, 29);
			this.m_threshold.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
			this.m_threshold.Minimum = new decimal(new int[] {
            100000,
            0,
            0,
            -2147483648});
			this.m_threshold.Name = "m_threshold";
			this.m_threshold.Size = new System.Drawing.Size(100, 20);
			this.m_threshold.TabIndex = 18;
			// 
			// m_sigma
			// 
			this.m_sigma.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.m_sigma.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_sigma.Location = new System.Drawing.Point(106, 55);
			this.m_sigma.MinimumSize = new System.Drawing.Size(20, 21);
			this.m_sigma.Name = "m_sigma";
			this.m_sigma.Size = new System.Drawing.Size(191, 21);
			this.m_sigma.TabIndex = 19;
			this.m_sigma.UnitValue = null;
			// 
			// ChannelSettingsControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_tablelayout);
			this.Name = "ChannelSettingsControl";
			this.Size = new System.Drawing.Size(300, 80);
			this.m_tablelayout.ResumeLayout(false);
			this.m_tablelayout.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_threshold)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel m_tablelayout;
		private System.Windows.Forms.Label m_actionLabel;
		private System.Windows.Forms.Label m_thresholdLabel;
		private BrowserControls.SegmentedControl.SegmentedControl m_actions;
		private System.Windows.Forms.Label m_sigmaLabel;
		private System.Windows.Forms.NumericUpDown m_threshold;
		private calnera.shareui.controls.UnitTextBox m_sigma;
	}
}
