namespace calnera.analysis.imagefilter.ui.background
{
    partial class SourceControl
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
            this.label2 = new System.Windows.Forms.Label();
            this.m_diameterLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_thresholdLabel = new System.Windows.Forms.Label();
            this.m_thresholderLabel = new System.Windows.Forms.Label();
            this.m_scopeLabel = new System.Windows.Forms.Label();
            this.m_subtractionMethod = new BrowserControls.SafeComboBox();
            this.m_extractionMethod = new BrowserControls.SegmentedControl.SegmentedControl();
            this.m_thresholder = new BrowserControls.SafePopupComboBox();
            this.m_scope = new BrowserControls.SafeComboBox();
            this.m_backgroundType = new BrowserControls.SegmentedControl.SegmentedControl();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.m_threshold = new System.Windows.Forms.NumericUpDown();
            this.m_diameterPanel = new System.Windows.Forms.Panel();
            this.m_diameterSlider = new BrowserControls.SliderControl();
            this.m_diameter = new calnera.shareui.controls.UnitTextBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.m_meanOverPlanes = new System.Windows.Forms.CheckBox();
            this.m_meanOverFrames = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_threshold)).BeginInit();
            this.m_diameterPanel.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Right;
            this.label2.Location = new System.Drawing.Point(409, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(46, 32);
            this.label2.TabIndex = 0;
            this.label2.Text = "Method:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_diameterLabel
            // 
            this.m_diameterLabel.AutoSize = true;
            this.m_diameterLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_diameterLabel.Location = new System.Drawing.Point(3, 32);
            this.m_diameterLabel.MinimumSize = new System.Drawing.Size(0, 27);
            this.m_diameterLabel.Name = "m_diameterLabel";
            this.m_diameterLabel.Size = new System.Drawing.Size(95, 27);
            this.m_diameterLabel.TabIndex = 3;
            this.m_diameterLabel.Text = "Blur Diameter:";
            this.m_diameterLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 101F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 293F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 64F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.m_thresholdLabel, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.m_thresholderLabel, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.m_scopeLabel, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_subtractionMethod, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.m_extractionMethod, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_thresholder, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.m_scope, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_backgroundType, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.label2, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_diameterLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.label5, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.label4, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_threshold, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.m_diameterPanel, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 3, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(696, 167);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // m_thresholdLabel
            // 
            this.m_thresholdLabel.AutoSize = true;
            this.m_thresholdLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_thresholdLabel.Location = new System.Drawing.Point(3, 113);
            this.m_thresholdLabel.MinimumSize = new System.Drawing.Size(0, 27);
            this.m_thresholdLabel.Name = "m_thresholdLabel";
            this.m_thresholdLabel.Size = new System.Drawing.Size(95, 27);
            this.m_thresholdLabel.TabIndex = 9;
            this.m_thresholdLabel.Text = "Threshold:";
            this.m_thresholdLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_thresholderLabel
            // 
            this.m_thresholderLabel.AutoSize = true;
            this.m_thresholderLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_thresholderLabel.Location = new System.Drawing.Point(3, 86);
            this.m_thresholderLabel.MinimumSize = new System.Drawing.Size(0, 27);
            this.m_thresholderLabel.Name = "m_thresholderLabel";
            this.m_thresholderLabel.Size = new System.Drawing.Size(95, 27);
            this.m_thresholderLabel.TabIndex = 8;
            this.m_thresholderLabel.Text = "Thresholder:";
            this.m_thresholderLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_scopeLabel
            // 
            this.m_scopeLabel.AutoSize = true;
            this.m_scopeLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_scopeLabel.Location = new System.Drawing.Point(3, 59);
            this.m_scopeLabel.MinimumSize = new System.Drawing.Size(0, 27);
            this.m_scopeLabel.Name = "m_scopeLabel";
            this.m_scopeLabel.Size = new System.Drawing.Size(95, 27);
            this.m_scopeLabel.TabIndex = 7;
            this.m_scopeLabel.Text = "Image Set:";
            this.m_scopeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_subtractionMethod
            // 
            this.m_subtractionMethod.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_subtractionMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_subtractionMethod.FormattingEnabled = true;
            this.m_subtractionMethod.Items.AddRange(new object[] {
            "Preserve Bright",
            "Preserve Dark",
            "Preserve Both"});
            this.m_subtractionMethod.Location = new System.Drawing.Point(104, 143);
            this.m_subtractionMethod.Name = "m_subtractionMethod";
            this.m_subtractionMethod.Size = new System.Drawing.Size(158, 21);
            this.m_subtractionMethod.TabIndex = 2;
            // 
            // m_extractionMethod
            // 
            this.m_extractionMethod.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_extractionMethod.Location = new System.Drawing.Point(461, 3);
            this.m_extractionMethod.Name = "m_extractionMethod";
            this.m_extractionMethod.Segments.Add(new BrowserControls.SegmentedControl.Segment() {
        Label = "Automatic",
        Width = 64
    });
            this.m_extractionMethod.Segments.Add(new BrowserControls.SegmentedControl.Segment() {
        Label = "Manual",
        Width = 64
    });
            this.m_extractionMethod.SelectedIndex = 0;
            this.m_extractionMethod.Size = new System.Drawing.Size(130, 26);
            this.m_extractionMethod.TabIndex = 4;
            this.m_extractionMethod.Text = "segmentedControl1";
            // 
            // m_thresholder
            // 
            this.m_thresholder.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_thresholder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_thresholder.FormattingEnabled = true;
            this.m_thresholder.Items.AddRange(new object[] {
            "Mean",
            "Huang",
            "Li",
            "Otsu",
            "Yen"});
            this.m_thresholder.Location = new System.Drawing.Point(104, 89);
            this.m_thresholder.Name = "m_thresholder";
            this.m_thresholder.Size = new System.Drawing.Size(158, 21);
            this.m_thresholder.TabIndex = 6;
            this.m_thresholder.Click += new System.EventHandler(this.m_thresholder_Click);
            // 
            // m_scope
            // 
            this.m_scope.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_scope.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_scope.FormattingEnabled = true;
            this.m_scope.Location = new System.Drawing.Point(104, 62);
            this.m_scope.Name = "m_scope";
            this.m_scope.Size = new System.Drawing.Size(287, 21);
            this.m_scope.TabIndex = 5;
            // 
            // m_backgroundType
            // 
            this.m_backgroundType.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_backgroundType.Location = new System.Drawing.Point(104, 3);
            this.m_backgroundType.Name = "m_backgroundType";
            this.m_backgroundType.Segments.Add(new BrowserControls.SegmentedControl.Segment() {
        Label = "Image",
        Width = 64
    });
            this.m_backgroundType.Segments.Add(new BrowserControls.SegmentedControl.Segment() {
        Label = "Constant",
        Width = 64
    });
            this.m_backgroundType.SelectedIndex = 0;
            this.m_backgroundType.Size = new System.Drawing.Size(130, 26);
            this.m_backgroundType.TabIndex = 1;
            this.m_backgroundType.Text = "segmentedControl1";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label5.Location = new System.Drawing.Point(3, 140);
            this.label5.MinimumSize = new System.Drawing.Size(0, 27);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(95, 27);
            this.label5.TabIndex = 2;
            this.label5.Text = "Correction Mode:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label4.Location = new System.Drawing.Point(3, 0);
            this.label4.MinimumSize = new System.Drawing.Size(0, 27);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(95, 32);
            this.label4.TabIndex = 1;
            this.label4.Text = "Background Input:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_threshold
            // 
            this.m_threshold.DecimalPlaces = 2;
            this.m_threshold.Location = new System.Drawing.Point(104, 116);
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
            this.m_threshold.TabIndex = 19;
            // 
            // m_diameterPanel
            // 
            this.m_diameterPanel.Controls.Add(this.m_diameterSlider);
            this.m_diameterPanel.Controls.Add(this.m_diameter);
            this.m_diameterPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_diameterPanel.Location = new System.Drawing.Point(101, 32);
            this.m_diameterPanel.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.m_diameterPanel.Name = "m_diameterPanel";
            this.m_diameterPanel.Size = new System.Drawing.Size(290, 27);
            this.m_diameterPanel.TabIndex = 23;
            // 
            // m_diameterSlider
            // 
            this.m_diameterSlider.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_diameterSlider.Font = new System.Drawing.Font("Segoe UI", 9.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.m_diameterSlider.LeftValue = 0;
            this.m_diameterSlider.Location = new System.Drawing.Point(0, 0);
            this.m_diameterSlider.Maximum = 255;
            this.m_diameterSlider.Name = "m_diameterSlider";
            this.m_diameterSlider.RightValue = 255;
            this.m_diameterSlider.Size = new System.Drawing.Size(270, 27);
            this.m_diameterSlider.TabIndex = 21;
            this.m_diameterSlider.TickStyle = System.Windows.Forms.TickStyle.None;
            this.m_diameterSlider.Value = 150;
            this.m_diameterSlider.ValueToLabelConversion = null;
            // 
            // m_diameter
            // 
            this.m_diameter.AutoSize = true;
            this.m_diameter.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_diameter.Dock = System.Windows.Forms.DockStyle.Right;
            this.m_diameter.Location = new System.Drawing.Point(270, 0);
            this.m_diameter.MinimumSize = new System.Drawing.Size(20, 21);
            this.m_diameter.Name = "m_diameter";
            this.m_diameter.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.m_diameter.Size = new System.Drawing.Size(20, 27);
            this.m_diameter.TabIndex = 20;
            this.m_diameter.UnitValue = null;
            // 
            // panel2
            // 
            this.panel2.AutoSize = true;
            this.panel2.Controls.Add(this.m_meanOverPlanes);
            this.panel2.Controls.Add(this.m_meanOverFrames);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel2.Location = new System.Drawing.Point(458, 32);
            this.panel2.Margin = new System.Windows.Forms.Padding(0);
            this.panel2.Name = "panel2";
            this.tableLayoutPanel1.SetRowSpan(this.panel2, 4);
            this.panel2.Size = new System.Drawing.Size(238, 108);
            this.panel2.TabIndex = 24;
            // 
            // m_meanOverPlanes
            // 
            this.m_meanOverPlanes.AutoSize = true;
            this.m_meanOverPlanes.Location = new System.Drawing.Point(3, 4);
            this.m_meanOverPlanes.Name = "m_meanOverPlanes";
            this.m_meanOverPlanes.Size = new System.Drawing.Size(112, 17);
            this.m_meanOverPlanes.TabIndex = 21;
            this.m_meanOverPlanes.Text = "Mean over Planes";
            this.m_meanOverPlanes.UseVisualStyleBackColor = true;
            // 
            // m_meanOverFrames
            // 
            this.m_meanOverFrames.AutoSize = true;
            this.m_meanOverFrames.Location = new System.Drawing.Point(121, 4);
            this.m_meanOverFrames.Name = "m_meanOverFrames";
            this.m_meanOverFrames.Size = new System.Drawing.Size(114, 17);
            this.m_meanOverFrames.TabIndex = 22;
            this.m_meanOverFrames.Text = "Mean over Time Points";
            this.m_meanOverFrames.UseVisualStyleBackColor = true;
            // 
            // SourceControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tableLayoutPanel1);
            this.MinimumSize = new System.Drawing.Size(500, 81);
            this.Name = "SourceControl";
            this.Size = new System.Drawing.Size(696, 167);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_threshold)).EndInit();
            this.m_diameterPanel.ResumeLayout(false);
            this.m_diameterPanel.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label m_diameterLabel;
        private BrowserControls.SafeComboBox m_scope;
        private BrowserControls.SafePopupComboBox m_thresholder;
        private BrowserControls.SegmentedControl.SegmentedControl m_backgroundType;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label m_scopeLabel;
        private BrowserControls.SegmentedControl.SegmentedControl m_extractionMethod;
        private System.Windows.Forms.Label m_thresholdLabel;
        private System.Windows.Forms.Label m_thresholderLabel;
        private System.Windows.Forms.NumericUpDown m_threshold;
        private global::calnera.shareui.controls.UnitTextBox m_diameter;
        private System.Windows.Forms.CheckBox m_meanOverPlanes;
        private System.Windows.Forms.CheckBox m_meanOverFrames;
        private System.Windows.Forms.Panel m_diameterPanel;
        private BrowserControls.SliderControl m_diameterSlider;
        private BrowserControls.SafeComboBox m_subtractionMethod;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel panel2;
    }
}
