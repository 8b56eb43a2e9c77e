namespace calnera.data.transformation.geometry
{
	partial class DataFlippingUI
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox m_flipXAxisButton;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.CheckBox m_flipYAxisButton;
		private System.Windows.Forms.CheckBox m_flipFramesButton;
		private System.Windows.Forms.CheckBox m_flipPlanesButton;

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
			this.m_flipXAxisButton = new System.Windows.Forms.CheckBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.m_flipYAxisButton = new System.Windows.Forms.CheckBox();
			this.m_flipFramesButton = new System.Windows.Forms.CheckBox();
			this.m_flipPlanesButton = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// m_flipXAxisButton
			// 
			this.m_flipXAxisButton.AutoSize = true;
			this.m_flipXAxisButton.Location = new System.Drawing.Point(3, 3);
			this.m_flipXAxisButton.Name = "m_flipXAxisButton";
			this.m_flipXAxisButton.Size = new System.Drawing.Size(74, 17);
			this.m_flipXAxisButton.TabIndex = 0;
			this.m_flipXAxisButton.Text = "Flip X-Axis";
			this.toolTip1.SetToolTip(this.m_flipXAxisButton, "Checking this control will flip the image stack along the x-axis.");
			this.m_flipXAxisButton.UseVisualStyleBackColor = true;
			this.m_flipXAxisButton.Click += new System.EventHandler(this.flipButtonClicked);
			// 
			// m_flipYAxisButton
			// 
			this.m_flipYAxisButton.AutoSize = true;
			this.m_flipYAxisButton.Location = new System.Drawing.Point(3, 26);
			this.m_flipYAxisButton.Name = "m_flipYAxisButton";
			this.m_flipYAxisButton.Size = new System.Drawing.Size(74, 17);
			this.m_flipYAxisButton.TabIndex = 1;
			this.m_flipYAxisButton.Text = "Flip Y-Axis";
			this.toolTip1.SetToolTip(this.m_flipYAxisButton, "Checking this control will flip the image stack along the y-axis.\r\n");
			this.m_flipYAxisButton.UseVisualStyleBackColor = true;
			this.m_flipYAxisButton.Click += new System.EventHandler(this.flipButtonClicked);
			// 
			// m_flipFramesButton
			// 
			this.m_flipFramesButton.AutoSize = true;
			this.m_flipFramesButton.Location = new System.Drawing.Point(3, 72);
			this.m_flipFramesButton.Name = "m_flipFramesButton";
			this.m_flipFramesButton.Size = new System.Drawing.Size(100, 17);
			this.m_flipFramesButton.TabIndex = 3;
			this.m_flipFramesButton.Text = "Flip Time Points";
			this.toolTip1.SetToolTip(this.m_flipFramesButton, "Checking this control will flip the image stack along the time-axis.\r\n");
			this.m_flipFramesButton.UseVisualStyleBackColor = true;
			this.m_flipFramesButton.Click += new System.EventHandler(this.flipButtonClicked);
			// 
			// m_flipPlanesButton
			// 
			this.m_flipPlanesButton.AutoSize = true;
			this.m_flipPlanesButton.Location = new System.Drawing.Point(3, 49);
			this.m_flipPlanesButton.Name = "m_flipPlanesButton";
			this.m_flipPlanesButton.Size = new System.Drawing.Size(74, 17);
			this.m_flipPlanesButton.TabIndex = 2;
			this.m_flipPlanesButton.Text = "Flip Z-Axis";
			this.toolTip1.SetToolTip(this.m_flipPlanesButton, "Checking this control will flip the image stack along the plane-axis.\r\n");
			this.m_flipPlanesButton.UseVisualStyleBackColor = true;
			this.m_flipPlanesButton.Click += new System.EventHandler(this.flipButtonClicked);
			// 
			// DataFlippingUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.m_flipFramesButton);
			this.Controls.Add(this.m_flipPlanesButton);
			this.Controls.Add(this.m_flipYAxisButton);
			this.Controls.Add(this.m_flipXAxisButton);
			this.Name = "DataFlippingUI";
			this.Size = new System.Drawing.Size(106, 92);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
