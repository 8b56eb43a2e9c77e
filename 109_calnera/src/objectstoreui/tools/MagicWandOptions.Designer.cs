namespace calnera.objectstoreui.tools
{
    partial class MagicWandOptions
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
            this.components = new System.ComponentModel.Container();
			System.Windows.Forms.TableLayoutPanel layout;
            BrowserControls.SegmentedControl.Segment segment1 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment segment2 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment segment3 = new BrowserControls.SegmentedControl.Segment();
            this.m_toleranceLimits = new BrowserControls.SegmentedControl.SegmentedControl();
            this.m_toleranceSlider = new BrowserControls.SliderControl();
            this.m_isUseHoles = new System.Windows.Forms.CheckBox();
            this.m_tolerance = new System.Windows.Forms.TextBox();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
			System.Windows.Forms.Label toleranceLabel;

			layout = new System.Windows.Forms.TableLayoutPanel();
			toleranceLabel = new System.Windows.Forms.Label();
            layout.SuspendLayout();
            this.SuspendLayout();
            // 
			// layout
			// 
			layout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			layout.ColumnCount = 6;
			layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
			layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
			layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
			layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
			layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
			layout.Controls.Add(this.m_toleranceLimits, 0, 0);
			layout.Controls.Add(toleranceLabel, 1, 0);
			layout.Controls.Add(this.m_toleranceSlider, 2, 0);
			layout.Controls.Add(this.m_isUseHoles, 4, 0);
			layout.Controls.Add(this.m_tolerance, 3, 0);
			layout.Location = new System.Drawing.Point(0, 0);
			layout.Margin = new System.Windows.Forms.Padding(0);
			layout.Name = "layout";
			layout.RowCount = 1;
            layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			layout.Size = new System.Drawing.Size(675, 25);
			layout.TabIndex = 0;
            // 
            // m_toleranceLimits
            // 
            this.m_toleranceLimits.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));

            this.m_toleranceLimits.ImageMargins = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.m_toleranceLimits.Location = new System.Drawing.Point(3, 0);
            this.m_toleranceLimits.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.m_toleranceLimits.Name = "m_toleranceLimits";

            segment1.Label = "Bright Objects";
            segment1.Width = 85;
            segment2.Label = "Dark Objects";
            segment2.Width = 75;
            segment3.Label = "Tolerance Range";
            segment3.Width = 100;

            this.m_toleranceLimits.Segments.Add(segment1);
            this.m_toleranceLimits.Segments.Add(segment2);
            this.m_toleranceLimits.Segments.Add(segment3);
            this.m_toleranceLimits.SelectedIndex = 0;
            this.m_toleranceLimits.Size = new System.Drawing.Size(274, 22);
            this.m_toleranceLimits.TabIndex = 15;
            this.m_toleranceLimits.Text = "segmentedControl1";

            // 
            // toleranceLabel
            // 
            toleranceLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            toleranceLabel.AutoSize = true;
            toleranceLabel.Location = new System.Drawing.Point(283, 6);
            toleranceLabel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            toleranceLabel.Name = "tolerance";
            toleranceLabel.Size = new System.Drawing.Size(58, 13);
            toleranceLabel.TabIndex = 0;
            toleranceLabel.Text = "Tolerance:";

			// 
            // m_toleranceSlider
            // 
            this.m_toleranceSlider.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_toleranceSlider.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.m_toleranceSlider.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.m_toleranceSlider.IsEditEnabled = true;
            this.m_toleranceSlider.LeftValue = 0;
            this.m_toleranceSlider.Location = new System.Drawing.Point(341, 0);
			this.m_toleranceSlider.Margin = new System.Windows.Forms.Padding(0);
            this.m_toleranceSlider.Maximum = 100;
            this.m_toleranceSlider.Name = "m_toleranceSlider";
            this.m_toleranceSlider.RightValue = 100;
            this.m_toleranceSlider.Size = new System.Drawing.Size(150, 25);
            this.m_toleranceSlider.TabIndex = 13;
            this.m_toleranceSlider.TickFrequency = 100;
            this.m_toleranceSlider.TickLargeFrequency = 0;
			this.m_toleranceSlider.TickStyle = System.Windows.Forms.TickStyle.None;
			this.m_toleranceSlider.ValueToLabelConversion = null;
			// 
			// m_isUseHoles
			// 
			this.m_isUseHoles.Location = new System.Drawing.Point(544, 0);
			this.m_isUseHoles.Margin = new System.Windows.Forms.Padding(10, 0, 0, 0);
			this.m_isUseHoles.Name = "m_isUseHoles";
			this.m_isUseHoles.Size = new System.Drawing.Size(81, 25);
			this.m_isUseHoles.TabIndex = 7;
			this.m_isUseHoles.Text = "Allow Holes";
			this.m_isUseHoles.UseVisualStyleBackColor = true;
			// 
			// m_tolerance
			// 
			this.m_tolerance.Location = new System.Drawing.Point(494, 3);
			this.m_tolerance.Name = "m_tolerance";
			this.m_tolerance.Size = new System.Drawing.Size(37, 20);
			this.m_tolerance.TabIndex = 16;
			this.m_tolerance.Text = "100 %";
			this.m_tolerance.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.m_tolerance.Enter += OnToleranceEnter;
			this.m_tolerance.Leave += OnToleranceLeave;
			// 
			// MagicWandOptions
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(layout);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "MagicWandOptions";
			this.Size = new System.Drawing.Size(675, 25);
            layout.ResumeLayout(false);
            layout.PerformLayout();
            this.ResumeLayout(false);
        }

		#endregion

        private System.Windows.Forms.ToolTip m_toolTip;
        private BrowserControls.SliderControl m_toleranceSlider;
        private System.Windows.Forms.CheckBox m_isUseHoles;
        private BrowserControls.SegmentedControl.SegmentedControl m_toleranceLimits;
        private System.Windows.Forms.TextBox m_tolerance;
	}
}
