namespace calnera.browser.scopefusion
{
    partial class ManualTransformationControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button m_pasteFromClipboardButton;
        private System.Windows.Forms.Button m_copyToClipboardButton;
        private System.Windows.Forms.Button m_copyFromLandmarksButton;
        private System.Windows.Forms.NumericUpDown m_xScalingNumericTextBox;
        private System.Windows.Forms.NumericUpDown m_yScalingNumericTextBox;
        private System.Windows.Forms.NumericUpDown m_zScalingNumericTextBox;
        private System.Windows.Forms.NumericUpDown m_xRotationNumericTextBox;
        private System.Windows.Forms.NumericUpDown m_yRotationNumericTextBox;
        private System.Windows.Forms.NumericUpDown m_zRotationNumericTextBox;
        private shareui.controls.UnitTextBox m_zTranslationUnitTextBox;
        private shareui.controls.UnitTextBox m_yTranslationUnitTextBox;
        private shareui.controls.UnitTextBox m_xTranslationUnitTextBox;
        private System.Windows.Forms.ToolTip toolTip1;

        #region Component Designer generated code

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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_xTranslationUnitTextBox = new shareui.controls.UnitTextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_copyFromLandmarksButton = new System.Windows.Forms.Button();
            this.m_xScalingNumericTextBox = new System.Windows.Forms.NumericUpDown();
            this.m_yScalingNumericTextBox = new System.Windows.Forms.NumericUpDown();
            this.m_zScalingNumericTextBox = new System.Windows.Forms.NumericUpDown();
            this.m_xRotationNumericTextBox = new System.Windows.Forms.NumericUpDown();
            this.m_yRotationNumericTextBox = new System.Windows.Forms.NumericUpDown();
            this.m_zRotationNumericTextBox = new System.Windows.Forms.NumericUpDown();
            this.m_yTranslationUnitTextBox = new shareui.controls.UnitTextBox();
            this.m_zTranslationUnitTextBox = new shareui.controls.UnitTextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip();
            this.m_pasteFromClipboardButton = new System.Windows.Forms.Button();
            this.m_copyToClipboardButton = new System.Windows.Forms.Button();
            System.Windows.Forms.Label rotationLabel;
            System.Windows.Forms.Label xLabel;
            System.Windows.Forms.Label yLabel;
            System.Windows.Forms.Label zLabel;
            System.Windows.Forms.Label offsetLabel;
            System.Windows.Forms.TableLayoutPanel tableLayout;
            System.Windows.Forms.Label label1;
            rotationLabel = new System.Windows.Forms.Label();
            xLabel = new System.Windows.Forms.Label();
            yLabel = new System.Windows.Forms.Label();
            zLabel = new System.Windows.Forms.Label();
            offsetLabel = new System.Windows.Forms.Label();
            tableLayout = new System.Windows.Forms.TableLayoutPanel();
            label1 = new System.Windows.Forms.Label();
            tableLayout.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_xScalingNumericTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_yScalingNumericTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_zScalingNumericTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_xRotationNumericTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_yRotationNumericTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_zRotationNumericTextBox)).BeginInit();
            this.SuspendLayout();
            // 
            // rotationLabel
            // 
            rotationLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            rotationLabel.AutoSize = true;
            rotationLabel.Location = new System.Drawing.Point(3, 45);
            rotationLabel.Name = "rotationLabel";
            rotationLabel.Size = new System.Drawing.Size(96, 13);
            rotationLabel.TabIndex = 7;
            rotationLabel.Text = "Rotation (Degrees)";
            // 
            // xLabel
            // 
            xLabel.Anchor = System.Windows.Forms.AnchorStyles.Top;
            xLabel.AutoSize = true;
            xLabel.Location = new System.Drawing.Point(149, 0);
            xLabel.Name = "xRotationLabel";
            xLabel.Size = new System.Drawing.Size(14, 13);
            xLabel.TabIndex = 0;
            xLabel.Text = "X";
            // 
            // yLabel
            // 
            yLabel.Anchor = System.Windows.Forms.AnchorStyles.Top;
            yLabel.AutoSize = true;
            yLabel.Location = new System.Drawing.Point(258, 0);
            yLabel.Name = "yRotationLabel";
            yLabel.Size = new System.Drawing.Size(14, 13);
            yLabel.TabIndex = 1;
            yLabel.Text = "Y";
            // 
            // zLabel
            // 
            zLabel.Anchor = System.Windows.Forms.AnchorStyles.Top;
            zLabel.AutoSize = true;
            zLabel.Location = new System.Drawing.Point(368, 0);
            zLabel.Name = "zRotationLabel";
            zLabel.Size = new System.Drawing.Size(14, 13);
            zLabel.TabIndex = 2;
            zLabel.Text = "Z";
            // 
            // offsetLabel
            // 
            offsetLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            offsetLabel.AutoSize = true;
            offsetLabel.Location = new System.Drawing.Point(3, 19);
            offsetLabel.Name = "offsetLabel";
            offsetLabel.Size = new System.Drawing.Size(59, 13);
            offsetLabel.TabIndex = 3;
            offsetLabel.Text = "Scaling (%)";
            // 
            // tableLayout
            // 
            tableLayout.ColumnCount = 4;
            tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            tableLayout.Controls.Add(this.m_xTranslationUnitTextBox, 1, 3);
            tableLayout.Controls.Add(label1, 0, 3);
            tableLayout.Controls.Add(rotationLabel, 0, 2);
            tableLayout.Controls.Add(offsetLabel, 0, 1);
            tableLayout.Controls.Add(zLabel, 3, 0);
            tableLayout.Controls.Add(yLabel, 2, 0);
            tableLayout.Controls.Add(xLabel, 1, 0);
            tableLayout.Controls.Add(this.panel1, 0, 5);
            tableLayout.Controls.Add(this.m_xScalingNumericTextBox, 1, 1);
            tableLayout.Controls.Add(this.m_yScalingNumericTextBox, 2, 1);
            tableLayout.Controls.Add(this.m_zScalingNumericTextBox, 3, 1);
            tableLayout.Controls.Add(this.m_xRotationNumericTextBox, 1, 2);
            tableLayout.Controls.Add(this.m_yRotationNumericTextBox, 2, 2);
            tableLayout.Controls.Add(this.m_zRotationNumericTextBox, 3, 2);
            tableLayout.Controls.Add(this.m_yTranslationUnitTextBox, 2, 3);
            tableLayout.Controls.Add(this.m_zTranslationUnitTextBox, 3, 3);
            tableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayout.Location = new System.Drawing.Point(0, 0);
            tableLayout.Name = "tableLayout";
            tableLayout.RowCount = 6;
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            tableLayout.Size = new System.Drawing.Size(430, 174);
            tableLayout.TabIndex = 0;
            // 
            // m_xTranslationUnitTextBox
            // 
            this.m_xTranslationUnitTextBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_xTranslationUnitTextBox.Location = new System.Drawing.Point(105, 68);
            this.m_xTranslationUnitTextBox.MinimumSize = new System.Drawing.Size(20, 21);
            this.m_xTranslationUnitTextBox.Name = "m_xTranslationUnitTextBox";
            this.m_xTranslationUnitTextBox.NumberFormat = "";
            this.m_xTranslationUnitTextBox.Size = new System.Drawing.Size(103, 21);
            this.m_xTranslationUnitTextBox.TabIndex = 12;
            this.m_xTranslationUnitTextBox.UnitValue = null;
            this.m_xTranslationUnitTextBox.UnitValuePropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.unitTextChanged);
            this.m_xTranslationUnitTextBox.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.textbox_PreviewKeyDown);
            // 
            // label1
            // 
            label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(3, 72);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(59, 13);
            label1.TabIndex = 11;
            label1.Text = "Translation";
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))); 
            tableLayout.SetColumnSpan(this.panel1, 4);
            this.panel1.Controls.Add(this.m_pasteFromClipboardButton);
            this.panel1.Controls.Add(this.m_copyToClipboardButton);
            this.panel1.Controls.Add(this.m_copyFromLandmarksButton);
            this.panel1.Location = new System.Drawing.Point(0, 142);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(430, 32);
            this.panel1.TabIndex = 15;
            // 
            // m_copyFromLandmarksButton
            // 
            this.m_copyFromLandmarksButton.AutoSize = true;
            this.m_copyFromLandmarksButton.Location = new System.Drawing.Point(6, 3);
            this.m_copyFromLandmarksButton.Name = "m_copyFromLandmarksButton";
            this.m_copyFromLandmarksButton.Size = new System.Drawing.Size(119, 23);
            this.m_copyFromLandmarksButton.TabIndex = 0;
            this.m_copyFromLandmarksButton.Text = "Copy from Landmarks";
            this.m_copyFromLandmarksButton.UseVisualStyleBackColor = true;
            this.m_copyFromLandmarksButton.Click += new System.EventHandler(this.copyFromLandmarksButtonClicked);
            // 
            // m_xScalingNumericTextBox
            // 
            this.m_xScalingNumericTextBox.DecimalPlaces = 3;
            this.m_xScalingNumericTextBox.Location = new System.Drawing.Point(105, 16);
            this.m_xScalingNumericTextBox.Maximum = new decimal(new int[] {
            16000,
            0,
            0,
            0});
            this.m_xScalingNumericTextBox.Minimum = new decimal(new int[] {
            16000,
            0,
            0,
            -2147483648});
            this.m_xScalingNumericTextBox.Name = "m_xScalingNumericTextBox";
            this.m_xScalingNumericTextBox.Size = new System.Drawing.Size(103, 20);
            this.m_xScalingNumericTextBox.TabIndex = 4;
            this.m_xScalingNumericTextBox.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.m_xScalingNumericTextBox.ValueChanged += new System.EventHandler(this.textChanged);
            this.m_xScalingNumericTextBox.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.textbox_PreviewKeyDown);
            // 
            // m_yScalingNumericTextBox
            // 
            this.m_yScalingNumericTextBox.DecimalPlaces = 3;
            this.m_yScalingNumericTextBox.Location = new System.Drawing.Point(214, 16);
            this.m_yScalingNumericTextBox.Maximum = new decimal(new int[] {
            16000,
            0,
            0,
            0});
            this.m_yScalingNumericTextBox.Minimum = new decimal(new int[] {
            16000,
            0,
            0,
            -2147483648});
            this.m_yScalingNumericTextBox.Name = "m_yScalingNumericTextBox";
            this.m_yScalingNumericTextBox.Size = new System.Drawing.Size(103, 20);
            this.m_yScalingNumericTextBox.TabIndex = 5;
            this.m_yScalingNumericTextBox.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.m_yScalingNumericTextBox.ValueChanged += new System.EventHandler(this.textChanged);
            this.m_yScalingNumericTextBox.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.textbox_PreviewKeyDown);
            // 
            // m_zScalingNumericTextBox
            // 
            this.m_zScalingNumericTextBox.DecimalPlaces = 3;
            this.m_zScalingNumericTextBox.Location = new System.Drawing.Point(323, 16);
            this.m_zScalingNumericTextBox.Maximum = new decimal(new int[] {
            16000,
            0,
            0,
            0});
            this.m_zScalingNumericTextBox.Minimum = new decimal(new int[] {
            16000,
            0,
            0,
            -2147483648});
            this.m_zScalingNumericTextBox.Name = "m_zScalingNumericTextBox";
            this.m_zScalingNumericTextBox.Size = new System.Drawing.Size(103, 20);
            this.m_zScalingNumericTextBox.TabIndex = 6;
            this.m_zScalingNumericTextBox.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.m_zScalingNumericTextBox.ValueChanged += new System.EventHandler(this.textChanged);
            this.m_zScalingNumericTextBox.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.textbox_PreviewKeyDown);
            // 
            // m_xRotationNumericTextBox
            // 
            this.m_xRotationNumericTextBox.DecimalPlaces = 3;
            this.m_xRotationNumericTextBox.Location = new System.Drawing.Point(105, 42);
            this.m_xRotationNumericTextBox.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this.m_xRotationNumericTextBox.Minimum = new decimal(new int[] {
            360,
            0,
            0,
            -2147483648});
            this.m_xRotationNumericTextBox.Name = "m_xRotationNumericTextBox";
            this.m_xRotationNumericTextBox.Size = new System.Drawing.Size(103, 20);
            this.m_xRotationNumericTextBox.TabIndex = 8;
            this.m_xRotationNumericTextBox.ValueChanged += new System.EventHandler(this.textChanged);
            this.m_xRotationNumericTextBox.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.textbox_PreviewKeyDown);
            // 
            // m_yRotationNumericTextBox
            // 
            this.m_yRotationNumericTextBox.DecimalPlaces = 3;
            this.m_yRotationNumericTextBox.Location = new System.Drawing.Point(214, 42);
            this.m_yRotationNumericTextBox.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this.m_yRotationNumericTextBox.Minimum = new decimal(new int[] {
            360,
            0,
            0,
            -2147483648});
            this.m_yRotationNumericTextBox.Name = "m_yRotationNumericTextBox";
            this.m_yRotationNumericTextBox.Size = new System.Drawing.Size(103, 20);
            this.m_yRotationNumericTextBox.TabIndex = 9;
            this.m_yRotationNumericTextBox.ValueChanged += new System.EventHandler(this.textChanged);
            this.m_yRotationNumericTextBox.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.textbox_PreviewKeyDown);
            // 
            // m_zRotationNumericTextBox
            // 
            this.m_zRotationNumericTextBox.DecimalPlaces = 3;
            this.m_zRotationNumericTextBox.Location = new System.Drawing.Point(323, 42);
            this.m_zRotationNumericTextBox.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this.m_zRotationNumericTextBox.Minimum = new decimal(new int[] {
            360,
            0,
            0,
            -2147483648});
            this.m_zRotationNumericTextBox.Name = "m_zRotationNumericTextBox";
            this.m_zRotationNumericTextBox.Size = new System.Drawing.Size(103, 20);
            this.m_zRotationNumericTextBox.TabIndex = 10;
            this.m_zRotationNumericTextBox.ValueChanged += new System.EventHandler(this.textChanged);
            this.m_zRotationNumericTextBox.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.textbox_PreviewKeyDown);
            // 
            // m_yTranslationUnitTextBox
            // 
            this.m_yTranslationUnitTextBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_yTranslationUnitTextBox.Location = new System.Drawing.Point(214, 68);
            this.m_yTranslationUnitTextBox.MinimumSize = new System.Drawing.Size(20, 21);
            this.m_yTranslationUnitTextBox.Name = "m_yTranslationUnitTextBox";
            this.m_yTranslationUnitTextBox.NumberFormat = "";
            this.m_yTranslationUnitTextBox.Size = new System.Drawing.Size(103, 21);
            this.m_yTranslationUnitTextBox.TabIndex = 13;
            this.m_yTranslationUnitTextBox.UnitValue = null;
            this.m_yTranslationUnitTextBox.UnitValuePropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.unitTextChanged);
            this.m_yTranslationUnitTextBox.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.textbox_PreviewKeyDown);
            // 
            // m_zTranslationUnitTextBox
            // 
            this.m_zTranslationUnitTextBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_zTranslationUnitTextBox.Location = new System.Drawing.Point(323, 68);
            this.m_zTranslationUnitTextBox.MinimumSize = new System.Drawing.Size(20, 21);
            this.m_zTranslationUnitTextBox.Name = "m_zTranslationUnitTextBox";
            this.m_zTranslationUnitTextBox.NumberFormat = "";
            this.m_zTranslationUnitTextBox.Size = new System.Drawing.Size(100, 21);
            this.m_zTranslationUnitTextBox.TabIndex = 14;
            this.m_zTranslationUnitTextBox.UnitValue = null;
            this.m_zTranslationUnitTextBox.UnitValuePropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.unitTextChanged);
            this.m_zTranslationUnitTextBox.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.textbox_PreviewKeyDown);
            // 
            // m_pasteFromClipboardButton
            // 
            this.m_pasteFromClipboardButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top| System.Windows.Forms.AnchorStyles.Right))); 
            this.m_pasteFromClipboardButton.AutoSize = true;
            this.m_pasteFromClipboardButton.Image = global::calnera.browser.scopefusion.Properties.Resources.paste_icon_16;
            this.m_pasteFromClipboardButton.Location = new System.Drawing.Point(403, 3);
            this.m_pasteFromClipboardButton.Name = "m_pasteFromClipboardButton";
            this.m_pasteFromClipboardButton.Size = new System.Drawing.Size(23, 23);
            this.m_pasteFromClipboardButton.TabIndex = 2;
            this.toolTip1.SetToolTip(this.m_pasteFromClipboardButton, "Paste transformation from clipboard");
            this.m_pasteFromClipboardButton.UseVisualStyleBackColor = true;
            this.m_pasteFromClipboardButton.Click += new System.EventHandler(this.m_pasteFromClipboardButton_Click);
            // 
            // m_copyToClipboardButton
            // 
            this.m_copyToClipboardButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_copyToClipboardButton.AutoSize = true;
            this.m_copyToClipboardButton.Image = global::calnera.browser.scopefusion.Properties.Resources.copy_icon_16;
            this.m_copyToClipboardButton.Location = new System.Drawing.Point(374, 3);
            this.m_copyToClipboardButton.Name = "m_copyToClipboardButton";
            this.m_copyToClipboardButton.Size = new System.Drawing.Size(23, 23);
            this.m_copyToClipboardButton.TabIndex = 1;
            this.toolTip1.SetToolTip(this.m_copyToClipboardButton, "Copy transformation to clipboard");
            this.m_copyToClipboardButton.UseVisualStyleBackColor = true;
            this.m_copyToClipboardButton.Click += new System.EventHandler(this.m_copyToClipboardButton_Click);
            // 
            // ManualTransformationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(tableLayout);
            this.MinimumSize = new System.Drawing.Size(380, 100);
            this.Name = "ManualTransformationControl";
            this.Size = new System.Drawing.Size(430, 174);
            tableLayout.ResumeLayout(false);
            tableLayout.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_xScalingNumericTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_yScalingNumericTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_zScalingNumericTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_xRotationNumericTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_yRotationNumericTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_zRotationNumericTextBox)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
