namespace calnera.data.transformation.general
{
    partial class ResampleTransformationUI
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
            components = new System.ComponentModel.Container();
            this.m_xAxisPercentage = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_yAxisPercentage = new System.Windows.Forms.NumericUpDown();
            this.m_planesPercentage = new System.Windows.Forms.NumericUpDown();
            this.m_planesAbsolute = new System.Windows.Forms.NumericUpDown();
            this.m_yAxisAbsolute = new System.Windows.Forms.NumericUpDown();
            this.m_xAxisAbsolute = new System.Windows.Forms.NumericUpDown();
            this.m_resetPlanesButton = new System.Windows.Forms.Button();
            this.m_resetYAxisButton = new System.Windows.Forms.Button();
            this.m_resetXAxisButton = new System.Windows.Forms.Button();
            this.m_lockXAxisButton = new System.Windows.Forms.CheckBox();
            this.m_lockYAxisButton = new System.Windows.Forms.CheckBox();
            this.m_lockPlanesButton = new System.Windows.Forms.CheckBox();
            this.m_interpolationComboBox = new BrowserControls.SafeComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.m_sizeUnitTextBox = new calnera.shareui.controls.UnitTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_xAxisPercentage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_yAxisPercentage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_planesPercentage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_planesAbsolute)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_yAxisAbsolute)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_xAxisAbsolute)).BeginInit();
            this.SuspendLayout();
            // 
            // m_xAxisPercentage
            // 
            this.m_xAxisPercentage.DecimalPlaces = 2;
            this.m_xAxisPercentage.Location = new System.Drawing.Point(92, 36);
            this.m_xAxisPercentage.Maximum = new decimal(new int[] {
            1600,
            0,
            0,
            0});
            this.m_xAxisPercentage.Name = "m_xAxisPercentage";
            this.m_xAxisPercentage.Size = new System.Drawing.Size(71, 20);
            this.m_xAxisPercentage.TabIndex = 3;
            this.m_xAxisPercentage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_toolTip.SetToolTip(this.m_xAxisPercentage, "With this control you can define the resampling factor along the x-axis as the pe" +
        "rcentage of the original extent.");
            this.m_xAxisPercentage.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.m_xAxisPercentage.ValueChanged += new System.EventHandler(this.percentageUpdated);
            this.m_xAxisPercentage.Enter += new System.EventHandler(this.numericEnter);
            this.m_xAxisPercentage.Leave += new System.EventHandler(this.numericLeft);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 38);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(36, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "X-Axis";
            // 
            // m_yAxisPercentage
            // 
            this.m_yAxisPercentage.DecimalPlaces = 2;
            this.m_yAxisPercentage.Location = new System.Drawing.Point(92, 60);
            this.m_yAxisPercentage.Maximum = new decimal(new int[] {
            1600,
            0,
            0,
            0});
            this.m_yAxisPercentage.Name = "m_yAxisPercentage";
            this.m_yAxisPercentage.Size = new System.Drawing.Size(71, 20);
            this.m_yAxisPercentage.TabIndex = 9;
            this.m_yAxisPercentage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_toolTip.SetToolTip(this.m_yAxisPercentage, "With this control you can define the resampling factor along the y-axis as the pe" +
        "rcentage of the original extent.");
            this.m_yAxisPercentage.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.m_yAxisPercentage.ValueChanged += new System.EventHandler(this.percentageUpdated);
            this.m_yAxisPercentage.Enter += new System.EventHandler(this.numericEnter);
            this.m_yAxisPercentage.Leave += new System.EventHandler(this.numericLeft);
            // 
            // m_planesPercentage
            // 
            this.m_planesPercentage.DecimalPlaces = 2;
            this.m_planesPercentage.Location = new System.Drawing.Point(92, 84);
            this.m_planesPercentage.Maximum = new decimal(new int[] {
            1600,
            0,
            0,
            0});
            this.m_planesPercentage.Name = "m_planesPercentage";
            this.m_planesPercentage.Size = new System.Drawing.Size(71, 20);
            this.m_planesPercentage.TabIndex = 15;
            this.m_planesPercentage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_toolTip.SetToolTip(this.m_planesPercentage, "With this control you can define the resampling factor for the planes" +
        " as the percentage of the original number of planes\r\n.");
            this.m_planesPercentage.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.m_planesPercentage.ValueChanged += new System.EventHandler(this.percentageUpdated);
            this.m_planesPercentage.Enter += new System.EventHandler(this.numericEnter);
            this.m_planesPercentage.Leave += new System.EventHandler(this.numericLeft);
            // 
            // m_planesAbsolute
            // 
            this.m_planesAbsolute.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_planesAbsolute.Location = new System.Drawing.Point(191, 84);
            this.m_planesAbsolute.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.m_planesAbsolute.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_planesAbsolute.Name = "m_planesAbsolute";
            this.m_planesAbsolute.Size = new System.Drawing.Size(81, 20);
            this.m_planesAbsolute.TabIndex = 17;
            this.m_planesAbsolute.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_toolTip.SetToolTip(this.m_planesAbsolute, "With this control you can define the desired number of planes.");
            this.m_planesAbsolute.Value = new decimal(new int[] {
            256,
            0,
            0,
            0});
            this.m_planesAbsolute.ValueChanged += new System.EventHandler(this.absoluteUpdated);
            this.m_planesAbsolute.Enter += new System.EventHandler(this.numericEnter);
            this.m_planesAbsolute.Leave += new System.EventHandler(this.numericLeft);
            // 
            // m_yAxisAbsolute
            // 
            this.m_yAxisAbsolute.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_yAxisAbsolute.Location = new System.Drawing.Point(191, 60);
            this.m_yAxisAbsolute.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.m_yAxisAbsolute.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_yAxisAbsolute.Name = "m_yAxisAbsolute";
            this.m_yAxisAbsolute.Size = new System.Drawing.Size(81, 20);
            this.m_yAxisAbsolute.TabIndex = 11;
            this.m_yAxisAbsolute.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_toolTip.SetToolTip(this.m_yAxisAbsolute, "With this control you can define the desired extent along the y-axis in pixels.\r\n" +
        "\r\n");
            this.m_yAxisAbsolute.Value = new decimal(new int[] {
            1024,
            0,
            0,
            0});
            this.m_yAxisAbsolute.ValueChanged += new System.EventHandler(this.absoluteUpdated);
            this.m_yAxisAbsolute.Enter += new System.EventHandler(this.numericEnter);
            this.m_yAxisAbsolute.Leave += new System.EventHandler(this.numericLeft);
            // 
            // m_xAxisAbsolute
            // 
            this.m_xAxisAbsolute.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_xAxisAbsolute.Location = new System.Drawing.Point(191, 36);
            this.m_xAxisAbsolute.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.m_xAxisAbsolute.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_xAxisAbsolute.Name = "m_xAxisAbsolute";
            this.m_xAxisAbsolute.Size = new System.Drawing.Size(81, 20);
            this.m_xAxisAbsolute.TabIndex = 5;
            this.m_xAxisAbsolute.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_toolTip.SetToolTip(this.m_xAxisAbsolute, "With this control you can define the desired extent along the x-axis in" +
        " pixels.\r\n");
            this.m_xAxisAbsolute.Value = new decimal(new int[] {
            1024,
            0,
            0,
            0});
            this.m_xAxisAbsolute.ValueChanged += new System.EventHandler(this.absoluteUpdated);
            this.m_xAxisAbsolute.Enter += new System.EventHandler(this.numericEnter);
            this.m_xAxisAbsolute.Leave += new System.EventHandler(this.numericLeft);
            // 
            // m_resetPlanesButton
            // 
            this.m_resetPlanesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_resetPlanesButton.Image = global::calnera.data.transformation.Properties.Resources.reset;
            this.m_resetPlanesButton.Location = new System.Drawing.Point(305, 84);
            this.m_resetPlanesButton.Name = "m_resetPlanesButton";
            this.m_resetPlanesButton.Size = new System.Drawing.Size(20, 20);
            this.m_resetPlanesButton.TabIndex = 19;
            this.m_toolTip.SetToolTip(this.m_resetPlanesButton, "Clicking this button will reset the resampling factor for the z-axis to 100%.");
            this.m_resetPlanesButton.UseVisualStyleBackColor = true;
            this.m_resetPlanesButton.Click += new System.EventHandler(this.resetClicked);
            // 
            // m_resetYAxisButton
            // 
            this.m_resetYAxisButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_resetYAxisButton.Image = global::calnera.data.transformation.Properties.Resources.reset;
            this.m_resetYAxisButton.Location = new System.Drawing.Point(305, 60);
            this.m_resetYAxisButton.Name = "m_resetYAxisButton";
            this.m_resetYAxisButton.Size = new System.Drawing.Size(20, 20);
            this.m_resetYAxisButton.TabIndex = 13;
            this.m_toolTip.SetToolTip(this.m_resetYAxisButton, "Clicking this button will reset the resampling factor for the y-axis to 100%.");
            this.m_resetYAxisButton.UseVisualStyleBackColor = true;
            this.m_resetYAxisButton.Click += new System.EventHandler(this.resetClicked);
            // 
            // m_resetXAxisButton
            // 
            this.m_resetXAxisButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_resetXAxisButton.Image = global::calnera.data.transformation.Properties.Resources.reset;
            this.m_resetXAxisButton.Location = new System.Drawing.Point(305, 36);
            this.m_resetXAxisButton.Name = "m_resetXAxisButton";
            this.m_resetXAxisButton.Size = new System.Drawing.Size(20, 20);
            this.m_resetXAxisButton.TabIndex = 7;
            this.m_toolTip.SetToolTip(this.m_resetXAxisButton, "Clicking this button will reset the resampling factor for the x-axis to 100%.");
            this.m_resetXAxisButton.UseVisualStyleBackColor = true;
            this.m_resetXAxisButton.Click += new System.EventHandler(this.resetClicked);
            // 
            // m_lockXAxisButton
            // 
            this.m_lockXAxisButton.AutoSize = true;
            this.m_lockXAxisButton.Checked = true;
            this.m_lockXAxisButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_lockXAxisButton.Location = new System.Drawing.Point(92, 146);
            this.m_lockXAxisButton.Name = "m_lockXAxisButton";
            this.m_lockXAxisButton.Size = new System.Drawing.Size(55, 17);
            this.m_lockXAxisButton.TabIndex = 21;
            this.m_lockXAxisButton.Text = "X-Axis";
            this.m_toolTip.SetToolTip(this.m_lockXAxisButton, "Checking this control will proportionally preserve the ratio of the x-axis w" +
        "ith regards to all other checked axes.");
            this.m_lockXAxisButton.UseVisualStyleBackColor = true;
            // 
            // m_lockYAxisButton
            // 
            this.m_lockYAxisButton.AutoSize = true;
            this.m_lockYAxisButton.Checked = true;
            this.m_lockYAxisButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_lockYAxisButton.Location = new System.Drawing.Point(154, 146);
            this.m_lockYAxisButton.Name = "m_lockYAxisButton";
            this.m_lockYAxisButton.Size = new System.Drawing.Size(55, 17);
            this.m_lockYAxisButton.TabIndex = 22;
            this.m_lockYAxisButton.Text = "Y-Axis";
            this.m_toolTip.SetToolTip(this.m_lockYAxisButton, "Checking this control will proportionally preserve the ratio of the y-axis w" +
        "ith regards to all other checked axes.");
            this.m_lockYAxisButton.UseVisualStyleBackColor = true;
            // 
            // m_lockPlanesButton
            // 
            this.m_lockPlanesButton.AutoSize = true;
            this.m_lockPlanesButton.Checked = true;
            this.m_lockPlanesButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_lockPlanesButton.Location = new System.Drawing.Point(216, 146);
            this.m_lockPlanesButton.Name = "m_lockPlanesButton";
            this.m_lockPlanesButton.Size = new System.Drawing.Size(55, 17);
            this.m_lockPlanesButton.TabIndex = 23;
            this.m_lockPlanesButton.Text = "Z-Axis";
            this.m_toolTip.SetToolTip(this.m_lockPlanesButton, "Checking this control will proportionally preserve the ratio of the number" +
        " of planes with regards to all other checked axes.");
            this.m_lockPlanesButton.UseVisualStyleBackColor = true;
            // 
            // m_interpolationComboBox
            // 
            this.m_interpolationComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_interpolationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_interpolationComboBox.FormattingEnabled = true;
            this.m_interpolationComboBox.Location = new System.Drawing.Point(92, 1);
            this.m_interpolationComboBox.Name = "m_interpolationComboBox";
            this.m_interpolationComboBox.Size = new System.Drawing.Size(180, 21);
            this.m_interpolationComboBox.TabIndex = 1;
            this.m_toolTip.SetToolTip(this.m_interpolationComboBox, "This control allows you to select an interpolation mode for resampling th" +
        "e image data.\r\n");
            this.m_interpolationComboBox.SelectedIndexChanged += new System.EventHandler(this.interpolationChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 62);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(36, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Y-Axis";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(4, 86);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(36, 13);
            this.label3.TabIndex = 14;
            this.label3.Text = "Z-Axis";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(166, 38);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(15, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "%";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(166, 62);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(15, 13);
            this.label5.TabIndex = 10;
            this.label5.Text = "%";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(166, 86);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(15, 13);
            this.label6.TabIndex = 16;
            this.label6.Text = "%";
            // 
            // label7
            // 
            this.label7.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(275, 86);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(21, 13);
            this.label7.TabIndex = 18;
            this.label7.Text = "pln";
            // 
            // label8
            // 
            this.label8.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(275, 62);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(18, 13);
            this.label8.TabIndex = 12;
            this.label8.Text = "px";
            // 
            // label9
            // 
            this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(275, 38);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(18, 13);
            this.label9.TabIndex = 6;
            this.label9.Text = "px";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(4, 147);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(77, 13);
            this.label10.TabIndex = 20;
            this.label10.Text = "Preserve Ratio";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(4, 4);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(65, 13);
            this.label11.TabIndex = 0;
            this.label11.Text = "Interpolation";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(4, 118);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(61, 13);
            this.label12.TabIndex = 24;
            this.label12.Text = "Target Size";
            // 
            // m_sizeUnitTextBox
            // 
            this.m_sizeUnitTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_sizeUnitTextBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_sizeUnitTextBox.Location = new System.Drawing.Point(92, 114);
            this.m_sizeUnitTextBox.MinimumSize = new System.Drawing.Size(20, 21);
            this.m_sizeUnitTextBox.Name = "m_sizeUnitTextBox";
            this.m_sizeUnitTextBox.NumberFormat = "";
            this.m_sizeUnitTextBox.Size = new System.Drawing.Size(180, 21);
            this.m_sizeUnitTextBox.TabIndex = 25;
            this.m_sizeUnitTextBox.UnitValue = null;
            this.m_sizeUnitTextBox.UnitValuePropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.m_sizeUnitTextBox_UnitValuePropertyChanged);
            this.m_sizeUnitTextBox.Leave += new System.EventHandler(this.m_sizeUnitTextBox_Leave);
            // 
            // ResampleTransformationUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.m_sizeUnitTextBox);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.m_interpolationComboBox);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.m_lockPlanesButton);
            this.Controls.Add(this.m_lockYAxisButton);
            this.Controls.Add(this.m_lockXAxisButton);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.m_planesAbsolute);
            this.Controls.Add(this.m_yAxisAbsolute);
            this.Controls.Add(this.m_xAxisAbsolute);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.m_resetPlanesButton);
            this.Controls.Add(this.m_resetYAxisButton);
            this.Controls.Add(this.m_resetXAxisButton);
            this.Controls.Add(this.m_planesPercentage);
            this.Controls.Add(this.m_yAxisPercentage);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_xAxisPercentage);
            this.Name = "ResampleTransformationUI";
            this.Size = new System.Drawing.Size(331, 173);
            ((System.ComponentModel.ISupportInitialize)(this.m_xAxisPercentage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_yAxisPercentage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_planesPercentage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_planesAbsolute)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_yAxisAbsolute)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_xAxisAbsolute)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Component Designer generated code

        private System.Windows.Forms.NumericUpDown m_xAxisPercentage;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolTip m_toolTip;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown m_yAxisPercentage;
        private System.Windows.Forms.NumericUpDown m_planesPercentage;
        private System.Windows.Forms.Button m_resetXAxisButton;
        private System.Windows.Forms.Button m_resetYAxisButton;
        private System.Windows.Forms.Button m_resetPlanesButton;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.NumericUpDown m_planesAbsolute;
        private System.Windows.Forms.NumericUpDown m_yAxisAbsolute;
        private System.Windows.Forms.NumericUpDown m_xAxisAbsolute;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.CheckBox m_lockXAxisButton;
        private System.Windows.Forms.CheckBox m_lockYAxisButton;
        private System.Windows.Forms.CheckBox m_lockPlanesButton;
        private System.Windows.Forms.Label label11;
        private BrowserControls.SafeComboBox m_interpolationComboBox;
        private System.Windows.Forms.Label label12;
        private shareui.controls.UnitTextBox m_sizeUnitTextBox;
    }
}
