using calnera.data.transformation.control.interaction;

namespace calnera.data.transformation.geometry
{
	partial class PerspectiveTransformationUI
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.m_backPlaneScalingControl = new SliderTextBoxControl();
			this.m_frontPlaneScalingControl = new SliderTextBoxControl();
			this.m_centerYControl = new SliderTextBoxControl();
			this.m_centerXControl = new SliderTextBoxControl();
			this.SuspendLayout();
			// 
			// m_backPlaneScalingControl
			// 
			this.m_backPlaneScalingControl.DefaultValue = 1;
			this.m_backPlaneScalingControl.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_backPlaneScalingControl.IsDouble = true;
			this.m_backPlaneScalingControl.Label = "Back Plane Scaling:";
			this.m_backPlaneScalingControl.LabelWidth = 105;
			this.m_backPlaneScalingControl.Location = new System.Drawing.Point(0, 150);
			this.m_backPlaneScalingControl.Maximum = 1;
			this.m_backPlaneScalingControl.Minimum = 0;
			this.m_backPlaneScalingControl.MinimumSize = new System.Drawing.Size(300, 50);
			this.m_backPlaneScalingControl.Name = "m_backPlaneScalingControl";
			this.m_backPlaneScalingControl.Size = new System.Drawing.Size(361, 50);
			this.m_backPlaneScalingControl.TabIndex = 3;
			this.toolTip1.SetToolTip(this.m_backPlaneScalingControl, "This control allows you to scale the back plane.");
			this.m_backPlaneScalingControl.Value = 1;
			this.m_backPlaneScalingControl.ValueChanged += new System.EventHandler(this.sliderChanged);
			this.m_backPlaneScalingControl.ValueChanging += new System.EventHandler(this.sliderChanging);
			// 
			// m_frontPlaneScalingControl
			// 
			this.m_frontPlaneScalingControl.DefaultValue = 1;
			this.m_frontPlaneScalingControl.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_frontPlaneScalingControl.IsDouble = true;
			this.m_frontPlaneScalingControl.Label = "Front Plane Scaling:";
			this.m_frontPlaneScalingControl.LabelWidth = 105;
			this.m_frontPlaneScalingControl.Location = new System.Drawing.Point(0, 100);
			this.m_frontPlaneScalingControl.Maximum = 1;
			this.m_frontPlaneScalingControl.Minimum = 0;
			this.m_frontPlaneScalingControl.MinimumSize = new System.Drawing.Size(300, 50);
			this.m_frontPlaneScalingControl.Name = "m_frontPlaneScalingControl";
			this.m_frontPlaneScalingControl.Size = new System.Drawing.Size(361, 50);
			this.m_frontPlaneScalingControl.TabIndex = 2;
			this.toolTip1.SetToolTip(this.m_frontPlaneScalingControl, "This control allows you to scale the front plane.");
			this.m_frontPlaneScalingControl.Value = 1;
			this.m_frontPlaneScalingControl.ValueChanged += new System.EventHandler(this.sliderChanged);
			this.m_frontPlaneScalingControl.ValueChanging += new System.EventHandler(this.sliderChanging);
			// 
			// m_centerYControl
			// 
			this.m_centerYControl.DefaultValue = 0;
			this.m_centerYControl.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_centerYControl.IsDouble = false;
			this.m_centerYControl.Label = "Center Y:";
			this.m_centerYControl.LabelWidth = 105;
			this.m_centerYControl.Location = new System.Drawing.Point(0, 50);
			this.m_centerYControl.Maximum = 512D;
			this.m_centerYControl.Minimum = 0;
			this.m_centerYControl.MinimumSize = new System.Drawing.Size(300, 50);
			this.m_centerYControl.Name = "m_centerYControl";
			this.m_centerYControl.Size = new System.Drawing.Size(361, 50);
			this.m_centerYControl.TabIndex = 1;
			this.toolTip1.SetToolTip(this.m_centerYControl, "This control allows you to steer the skewness of the perspective projection along" +
        " the y-axis.");
			this.m_centerYControl.Value = 256;
			this.m_centerYControl.ValueChanged += new System.EventHandler(this.sliderChanged);
			this.m_centerYControl.ValueChanging += new System.EventHandler(this.sliderChanging);
			// 
			// m_centerXControl
			// 
			this.m_centerXControl.DefaultValue = 0;
			this.m_centerXControl.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_centerXControl.IsDouble = false;
			this.m_centerXControl.Label = "Center X:";
			this.m_centerXControl.LabelWidth = 105;
			this.m_centerXControl.Location = new System.Drawing.Point(0, 0);
			this.m_centerXControl.Maximum = 512D;
			this.m_centerXControl.Minimum = 0;
			this.m_centerXControl.MinimumSize = new System.Drawing.Size(300, 50);
			this.m_centerXControl.Name = "m_centerXControl";
			this.m_centerXControl.Size = new System.Drawing.Size(361, 50);
			this.m_centerXControl.TabIndex = 0;
			this.toolTip1.SetToolTip(this.m_centerXControl, "This control allows you to steer the skewness of the perspective projection along" +
        " the x-axis.");
			this.m_centerXControl.Value = 256;
			this.m_centerXControl.ValueChanged += new System.EventHandler(this.sliderChanged);
			this.m_centerXControl.ValueChanging += new System.EventHandler(this.sliderChanging);
			// 
			// PerspectiveTransformationUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.AutoScrollMinSize = new System.Drawing.Size(315, 200);
			this.AutoSize = true;
			this.Controls.Add(this.m_backPlaneScalingControl);
			this.Controls.Add(this.m_frontPlaneScalingControl);
			this.Controls.Add(this.m_centerYControl);
			this.Controls.Add(this.m_centerXControl);
			this.Name = "PerspectiveTransformationUI";
			this.Size = new System.Drawing.Size(361, 200);
			this.ResumeLayout(false);
		}
		#endregion

		private SliderTextBoxControl m_centerXControl;
		private SliderTextBoxControl m_centerYControl;
		private SliderTextBoxControl m_frontPlaneScalingControl;
		private SliderTextBoxControl m_backPlaneScalingControl;
		private System.Windows.Forms.ToolTip toolTip1;
    }
}
