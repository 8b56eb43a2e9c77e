namespace calnera.data.transformation.geometry
{
    using System.Windows.Forms;
    using calnera.data.transformation.control.interaction;
    partial class FreeDataShearingUI
    {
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
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.panel5 = new System.Windows.Forms.Panel();
            this.m_shearXByZControl = new calnera.data.transformation.control.interaction.SliderTextBoxControl();
            this.m_shearXByYControl = new calnera.data.transformation.control.interaction.SliderTextBoxControl();
            this.panel6 = new System.Windows.Forms.Panel();
            this.panel11 = new System.Windows.Forms.Panel();
            this.m_shearYByZControl = new calnera.data.transformation.control.interaction.SliderTextBoxControl();
            this.m_shearYByXControl = new calnera.data.transformation.control.interaction.SliderTextBoxControl();
            this.panel12 = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_shearZByYControl = new calnera.data.transformation.control.interaction.SliderTextBoxControl();
            this.m_shearZByXControl = new calnera.data.transformation.control.interaction.SliderTextBoxControl();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.panel5.SuspendLayout();
            this.panel6.SuspendLayout();
            this.panel11.SuspendLayout();
            this.panel12.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(3, 19);
            this.label1.Margin = new System.Windows.Forms.Padding(3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(84, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Shear X-Axis by ";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.m_shearXByZControl);
            this.panel5.Controls.Add(this.m_shearXByYControl);
            this.panel5.Controls.Add(this.panel6);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel5.Location = new System.Drawing.Point(0, 0);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(534, 110);
            this.panel5.TabIndex = 0;
            // 
            // m_shearXByZControl
            // 
            this.m_shearXByZControl.DefaultValue = 0D;
            this.m_shearXByZControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_shearXByZControl.IsDouble = true;
            this.m_shearXByZControl.Label = "Z-Axis";
            this.m_shearXByZControl.LabelWidth = 48;
            this.m_shearXByZControl.Location = new System.Drawing.Point(96, 50);
            this.m_shearXByZControl.Maximum = 3D;
            this.m_shearXByZControl.Minimum = -3D;
            this.m_shearXByZControl.MinimumSize = new System.Drawing.Size(100, 50);
            this.m_shearXByZControl.Name = "m_shearXByZControl";
            this.m_shearXByZControl.Size = new System.Drawing.Size(438, 50);
            this.m_shearXByZControl.TabIndex = 2;
            this.m_toolTip.SetToolTip(this.m_shearXByZControl, "This control allows you to define the shearing of the x-pixel coordinates along t" +
        "he planes.\r\n");
            this.m_shearXByZControl.Value = 0D;
            this.m_shearXByZControl.ValueChanged += new System.EventHandler(this.sliderChanged);
            // 
            // m_shearXByYControl
            // 
            this.m_shearXByYControl.DefaultValue = 0D;
            this.m_shearXByYControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_shearXByYControl.IsDouble = true;
            this.m_shearXByYControl.Label = "Y-Axis";
            this.m_shearXByYControl.LabelWidth = 48;
            this.m_shearXByYControl.Location = new System.Drawing.Point(96, 0);
            this.m_shearXByYControl.Maximum = 3D;
            this.m_shearXByYControl.Minimum = -3D;
            this.m_shearXByYControl.MinimumSize = new System.Drawing.Size(100, 50);
            this.m_shearXByYControl.Name = "m_shearXByYControl";
            this.m_shearXByYControl.Size = new System.Drawing.Size(438, 50);
            this.m_shearXByYControl.TabIndex = 1;
            this.m_toolTip.SetToolTip(this.m_shearXByYControl, "This control allows you to define the shearing of the x-pixel coordinates along t" +
        "he y-axis.");
            this.m_shearXByYControl.Value = 0D;
            this.m_shearXByYControl.ValueChanged += new System.EventHandler(this.sliderChanged);
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.label1);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel6.Location = new System.Drawing.Point(0, 0);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(96, 110);
            this.panel6.TabIndex = 0;
            // 
            // panel11
            // 
            this.panel11.Controls.Add(this.m_shearYByZControl);
            this.panel11.Controls.Add(this.m_shearYByXControl);
            this.panel11.Controls.Add(this.panel12);
            this.panel11.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel11.Location = new System.Drawing.Point(0, 110);
            this.panel11.Name = "panel11";
            this.panel11.Size = new System.Drawing.Size(534, 110);
            this.panel11.TabIndex = 1;
            // 
            // m_shearYByZControl
            // 
            this.m_shearYByZControl.DefaultValue = 0D;
            this.m_shearYByZControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_shearYByZControl.IsDouble = true;
            this.m_shearYByZControl.Label = "Z-Axis";
            this.m_shearYByZControl.LabelWidth = 48;
            this.m_shearYByZControl.Location = new System.Drawing.Point(96, 50);
            this.m_shearYByZControl.Maximum = 3D;
            this.m_shearYByZControl.Minimum = -3D;
            this.m_shearYByZControl.MinimumSize = new System.Drawing.Size(100, 50);
            this.m_shearYByZControl.Name = "m_shearYByZControl";
            this.m_shearYByZControl.Size = new System.Drawing.Size(438, 50);
            this.m_shearYByZControl.TabIndex = 2;
            this.m_toolTip.SetToolTip(this.m_shearYByZControl, "This control allows you to define the shearing of the y-pixel coordinates along t" +
        "he planes.\r\n");
            this.m_shearYByZControl.Value = 0D;
            this.m_shearYByZControl.ValueChanged += new System.EventHandler(this.sliderChanged);
            // 
            // m_shearYByXControl
            // 
            this.m_shearYByXControl.DefaultValue = 0D;
            this.m_shearYByXControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_shearYByXControl.IsDouble = true;
            this.m_shearYByXControl.Label = "X-Axis";
            this.m_shearYByXControl.LabelWidth = 48;
            this.m_shearYByXControl.Location = new System.Drawing.Point(96, 0);
            this.m_shearYByXControl.Maximum = 3D;
            this.m_shearYByXControl.Minimum = -3D;
            this.m_shearYByXControl.MinimumSize = new System.Drawing.Size(100, 50);
            this.m_shearYByXControl.Name = "m_shearYByXControl";
            this.m_shearYByXControl.Size = new System.Drawing.Size(438, 50);
            this.m_shearYByXControl.TabIndex = 1;
            this.m_toolTip.SetToolTip(this.m_shearYByXControl, "This control allows you to define the shearing of the y-pixel coordinates along t" +
        "he x-axis.\r\n");
            this.m_shearYByXControl.Value = 0D;
            this.m_shearYByXControl.ValueChanged += new System.EventHandler(this.sliderChanged);
            // 
            // panel12
            // 
            this.panel12.Controls.Add(this.label7);
            this.panel12.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel12.Location = new System.Drawing.Point(0, 0);
            this.panel12.Name = "panel12";
            this.panel12.Size = new System.Drawing.Size(96, 110);
            this.panel12.TabIndex = 0;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(3, 19);
            this.label7.Margin = new System.Windows.Forms.Padding(3);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(84, 13);
            this.label7.TabIndex = 0;
            this.label7.Text = "Shear Y-Axis by ";
            this.label7.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_shearZByYControl);
            this.panel1.Controls.Add(this.m_shearZByXControl);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 220);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(534, 110);
            this.panel1.TabIndex = 2;
            // 
            // m_shearZByYControl
            // 
            this.m_shearZByYControl.DefaultValue = 0D;
            this.m_shearZByYControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_shearZByYControl.IsDouble = true;
            this.m_shearZByYControl.Label = "Y-Axis";
            this.m_shearZByYControl.LabelWidth = 48;
            this.m_shearZByYControl.Location = new System.Drawing.Point(96, 50);
            this.m_shearZByYControl.Maximum = 3D;
            this.m_shearZByYControl.Minimum = -3D;
            this.m_shearZByYControl.MinimumSize = new System.Drawing.Size(100, 50);
            this.m_shearZByYControl.Name = "m_shearZByYControl";
            this.m_shearZByYControl.Size = new System.Drawing.Size(438, 50);
            this.m_shearZByYControl.TabIndex = 2;
            this.m_toolTip.SetToolTip(this.m_shearZByYControl, "This control allows you to define the shearing of the plane coordinates along th" +
        "e y-axis.\r\n\r\n");
            this.m_shearZByYControl.Value = 0D;
            this.m_shearZByYControl.ValueChanged += new System.EventHandler(this.sliderChanged);
            // 
            // m_shearZByXControl
            // 
            this.m_shearZByXControl.DefaultValue = 0D;
            this.m_shearZByXControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_shearZByXControl.IsDouble = true;
            this.m_shearZByXControl.Label = "X-Axis";
            this.m_shearZByXControl.LabelWidth = 48;
            this.m_shearZByXControl.Location = new System.Drawing.Point(96, 0);
            this.m_shearZByXControl.Maximum = 3D;
            this.m_shearZByXControl.Minimum = -3D;
            this.m_shearZByXControl.MinimumSize = new System.Drawing.Size(100, 50);
            this.m_shearZByXControl.Name = "m_shearZByXControl";
            this.m_shearZByXControl.Size = new System.Drawing.Size(438, 50);
            this.m_shearZByXControl.TabIndex = 1;
            this.m_toolTip.SetToolTip(this.m_shearZByXControl, "This control allows you to define the shearing of the plane coordinates along th" +
        "e x-axis.\r\n");
            this.m_shearZByXControl.Value = 0D;
            this.m_shearZByXControl.ValueChanged += new System.EventHandler(this.sliderChanged);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label2);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(96, 110);
            this.panel2.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(3, 19);
            this.label2.Margin = new System.Windows.Forms.Padding(3);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(84, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Shear Z-Axis by ";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // FreeDataShearingUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel11);
            this.Controls.Add(this.panel5);
            this.Name = "FreeDataShearingUI";
            this.Size = new System.Drawing.Size(534, 458);
            this.panel5.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.panel6.PerformLayout();
            this.panel11.ResumeLayout(false);
            this.panel12.ResumeLayout(false);
            this.panel12.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private bool m_isUpdating = false;
        private CompactResizeControl m_resizeControl;
        private DataTransformationConfigurationProperties m_properties;
        private System.ComponentModel.IContainer components;
        private Label label1;
        private Panel panel5;
        private SliderTextBoxControl m_shearXByYControl;
        private SliderTextBoxControl m_shearXByZControl;
        private Panel panel6;
        private Panel panel11;
        private SliderTextBoxControl m_shearYByZControl;
        private SliderTextBoxControl m_shearYByXControl;
        private Panel panel12;
        private Label label7;
        private Panel panel1;
        private SliderTextBoxControl m_shearZByYControl;
        private SliderTextBoxControl m_shearZByXControl;
        private Panel panel2;
        private Label label2;
        private System.Windows.Forms.ToolTip m_toolTip;
    }
}
