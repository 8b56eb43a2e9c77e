using calnera.data.transformation.control.interaction;

namespace calnera.data.transformation.geometry
{
	partial class FreeDataRotationUI
	{
		private System.ComponentModel.IContainer components;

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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FreeDataRotationUI));
			this.m_presetLabel = new System.Windows.Forms.Label();
			this.m_presetComboBox = new BrowserControls.SafeComboBox();
			this.m_presetPanel = new System.Windows.Forms.Panel();
			this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.m_xAxisControl = new SliderTextBoxControl();
			this.m_yAxisControl = new SliderTextBoxControl();
			this.m_zAxisControl = new SliderTextBoxControl();
			this.m_presetPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_presetLabel
			// 
			this.m_presetLabel.AutoSize = true;
			this.m_presetLabel.Location = new System.Drawing.Point(3, 7);
			this.m_presetLabel.Name = "m_presetLabel";
			this.m_presetLabel.Size = new System.Drawing.Size(42, 13);
			this.m_presetLabel.TabIndex = 0;
			this.m_presetLabel.Text = "Presets";
			this.m_presetLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// m_presetComboBox
			// 
			this.m_presetComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.m_presetComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_presetComboBox.FormattingEnabled = true;
			this.m_presetComboBox.Location = new System.Drawing.Point(122, 4);
			this.m_presetComboBox.Name = "m_presetComboBox";
			this.m_presetComboBox.Size = new System.Drawing.Size(268, 21);
			this.m_presetComboBox.TabIndex = 1;
			this.m_toolTip.SetToolTip(this.m_presetComboBox, "This control allows you to select any plane defined in another view such as the clipping planes as the basis for the rotation.");
			this.m_presetComboBox.SelectedIndexChanged += new System.EventHandler(this.presetChanged);
			// 
			// m_presetPanel
			// 
			this.m_presetPanel.Controls.Add(this.m_presetComboBox);
			this.m_presetPanel.Controls.Add(this.m_presetLabel);
			this.m_presetPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_presetPanel.Location = new System.Drawing.Point(0, 0);
			this.m_presetPanel.Margin = new System.Windows.Forms.Padding(0);
			this.m_presetPanel.Name = "m_presetPanel";
			this.m_presetPanel.Size = new System.Drawing.Size(422, 41);
			this.m_presetPanel.TabIndex = 0;
			// 
			// m_xAxisControl
			// 
			this.m_xAxisControl.DefaultValue = 0D;
			this.m_xAxisControl.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_xAxisControl.IsDouble = true;
			this.m_xAxisControl.Label = "Rotation around X-Axis";
			this.m_xAxisControl.LabelWidth = 0;
			this.m_xAxisControl.Location = new System.Drawing.Point(0, 141);
			this.m_xAxisControl.Maximum = 180D;
			this.m_xAxisControl.Minimum = -180D;
			this.m_xAxisControl.MinimumSize = new System.Drawing.Size(150, 50);
			this.m_xAxisControl.Name = "m_xAxisControl";
			this.m_xAxisControl.Size = new System.Drawing.Size(422, 50);
			this.m_xAxisControl.TabIndex = 3;
			this.m_toolTip.SetToolTip(this.m_xAxisControl, "This control allows you to define the rotation of the image stack around the x-axis.\r\n");
			this.m_xAxisControl.Value = 0D;
			this.m_xAxisControl.ValueChanged += new System.EventHandler(this.sliderChanged);
			this.m_xAxisControl.ValueChanging += new System.EventHandler(this.sliderChanging);
			// 
			// m_yAxisControl
			// 
			this.m_yAxisControl.DefaultValue = 0D;
			this.m_yAxisControl.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_yAxisControl.IsDouble = true;
			this.m_yAxisControl.Label = "Rotation around Y-Axis";
			this.m_yAxisControl.LabelWidth = 0;
			this.m_yAxisControl.Location = new System.Drawing.Point(0, 91);
			this.m_yAxisControl.Maximum = 180D;
			this.m_yAxisControl.Minimum = -180D;
			this.m_yAxisControl.MinimumSize = new System.Drawing.Size(150, 50);
			this.m_yAxisControl.Name = "m_yAxisControl";
			this.m_yAxisControl.Size = new System.Drawing.Size(422, 50);
			this.m_yAxisControl.TabIndex = 2;
			this.m_toolTip.SetToolTip(this.m_yAxisControl, resources.GetString("m_yAxisControl.ToolTip"));
			this.m_yAxisControl.Value = 0D;
			this.m_yAxisControl.ValueChanged += new System.EventHandler(this.sliderChanged);
			this.m_yAxisControl.ValueChanging += new System.EventHandler(this.sliderChanging);
			// 
			// m_zAxisControl
			// 
			this.m_zAxisControl.DefaultValue = 0D;
			this.m_zAxisControl.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_zAxisControl.IsDouble = true;
			this.m_zAxisControl.Label = "Rotation around Z-Axis";
			this.m_zAxisControl.LabelWidth = 0;
			this.m_zAxisControl.Location = new System.Drawing.Point(0, 41);
			this.m_zAxisControl.Maximum = 180D;
			this.m_zAxisControl.Minimum = -180D;
			this.m_zAxisControl.MinimumSize = new System.Drawing.Size(150, 50);
			this.m_zAxisControl.Name = "m_zAxisControl";
			this.m_zAxisControl.Size = new System.Drawing.Size(422, 50);
			this.m_zAxisControl.TabIndex = 1;
			this.m_toolTip.SetToolTip(this.m_zAxisControl, resources.GetString("m_zAxisControl.ToolTip"));
			this.m_zAxisControl.Value = 0D;
			this.m_zAxisControl.ValueChanged += new System.EventHandler(this.sliderChanged);
			this.m_zAxisControl.ValueChanging += new System.EventHandler(this.sliderChanging);
			// 
			// FreeDataRotationUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.Controls.Add(this.m_xAxisControl);
			this.Controls.Add(this.m_yAxisControl);
			this.Controls.Add(this.m_zAxisControl);
			this.Controls.Add(this.m_presetPanel);
			this.Name = "FreeDataRotationUI";
			this.Size = new System.Drawing.Size(422, 290);
			this.m_presetPanel.ResumeLayout(false);
			this.m_presetPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Label m_presetLabel;
		private BrowserControls.SafeComboBox m_presetComboBox;
		private System.Windows.Forms.Panel m_presetPanel;
		private SliderTextBoxControl m_zAxisControl;
		private SliderTextBoxControl m_yAxisControl;
		private SliderTextBoxControl m_xAxisControl;
		private System.Windows.Forms.ToolTip m_toolTip;
	}
}
