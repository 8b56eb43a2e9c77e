using calnera.eveviewer.Properties;
namespace calnera.eveviewer.storyboard
{
    partial class KeyFrameEditor
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.layoutpanel = new System.Windows.Forms.TableLayoutPanel();
            this.keyframeHeader = new System.Windows.Forms.Label();
            this.frameValueLabel = new System.Windows.Forms.Label();
            this.m_frameValue = new System.Windows.Forms.NumericUpDown();
            this.transitationHeader = new System.Windows.Forms.Label();
            this.durationLabel = new System.Windows.Forms.Label();
            this.cameraLabel = new System.Windows.Forms.Label();
            this.m_cameraCheckbox = new System.Windows.Forms.CheckBox();
            this.m_cameraCombo = new BrowserControls.SafeComboBox();
            this.m_durationValue = new System.Windows.Forms.NumericUpDown();
            this.frameLabel = new System.Windows.Forms.Label();
            this.m_frameCheckbox = new System.Windows.Forms.CheckBox();
            this.m_frameCombo = new BrowserControls.SafeComboBox();
            this.opacityLabel = new System.Windows.Forms.Label();
            this.m_opacityCheckbox = new System.Windows.Forms.CheckBox();
            this.m_opacityCombo = new BrowserControls.SafeComboBox();
            this.slicesLabel = new System.Windows.Forms.Label();
            this.m_slicesCheckbox = new System.Windows.Forms.CheckBox();
            this.m_slicesCombo = new BrowserControls.SafeComboBox();
            this.cameraImage = new System.Windows.Forms.Label();
            this.frameImage = new System.Windows.Forms.Label();
            this.opacityImage = new System.Windows.Forms.Label();
            this.slicesImage = new System.Windows.Forms.Label();
            this.layoutpanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_frameValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_durationValue)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutpanel
            // 
            this.layoutpanel.AutoSize = true;
            this.layoutpanel.ColumnCount = 4;
            this.layoutpanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 19F));
            this.layoutpanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutpanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutpanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutpanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            this.layoutpanel.Controls.Add(this.keyframeHeader, 0, 0);
            this.layoutpanel.Controls.Add(this.frameValueLabel, 1, 1);
            this.layoutpanel.Controls.Add(this.m_frameValue, 3, 1);
            this.layoutpanel.Controls.Add(this.transitationHeader, 0, 2);
            this.layoutpanel.Controls.Add(this.durationLabel, 1, 3);
            this.layoutpanel.Controls.Add(this.cameraLabel, 1, 4);
            this.layoutpanel.Controls.Add(this.m_cameraCheckbox, 2, 4);
            this.layoutpanel.Controls.Add(this.m_cameraCombo, 3, 4);
            this.layoutpanel.Controls.Add(this.m_durationValue, 3, 3);
            this.layoutpanel.Controls.Add(this.frameLabel, 1, 5);
            this.layoutpanel.Controls.Add(this.m_frameCheckbox, 2, 5);
            this.layoutpanel.Controls.Add(this.m_frameCombo, 3, 5);
            this.layoutpanel.Controls.Add(this.opacityLabel, 1, 6);
            this.layoutpanel.Controls.Add(this.m_opacityCheckbox, 2, 6);
            this.layoutpanel.Controls.Add(this.m_opacityCombo, 3, 6);
            this.layoutpanel.Controls.Add(this.slicesLabel, 1, 7);
            this.layoutpanel.Controls.Add(this.m_slicesCheckbox, 2, 7);
            this.layoutpanel.Controls.Add(this.m_slicesCombo, 3, 7);
            this.layoutpanel.Controls.Add(this.cameraImage, 0, 4);
            this.layoutpanel.Controls.Add(this.frameImage, 0, 5);
            this.layoutpanel.Controls.Add(this.opacityImage, 0, 6);
            this.layoutpanel.Controls.Add(this.slicesImage, 0, 7);
            this.layoutpanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutpanel.Location = new System.Drawing.Point(0, 0);
            this.layoutpanel.Margin = new System.Windows.Forms.Padding(0);
            this.layoutpanel.Name = "layoutpanel";
            this.layoutpanel.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.layoutpanel.RowCount = 8;
            this.layoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutpanel.Size = new System.Drawing.Size(304, 210);
            this.layoutpanel.TabIndex = 0;
            // 
            // keyframeHeader
            // 
            this.keyframeHeader.AutoSize = true;
            this.layoutpanel.SetColumnSpan(this.keyframeHeader, 4);
            this.keyframeHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.keyframeHeader.Location = new System.Drawing.Point(4, 3);
            this.keyframeHeader.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.keyframeHeader.Name = "keyframeHeader";
            this.keyframeHeader.Size = new System.Drawing.Size(113, 13);
            this.keyframeHeader.TabIndex = 3;
            this.keyframeHeader.Text = "Selected Keyframe";
            // 
            // frameValueLabel
            // 
            this.frameValueLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.frameValueLabel.AutoSize = true;
            this.frameValueLabel.Location = new System.Drawing.Point(23, 21);
            this.frameValueLabel.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.frameValueLabel.Name = "frameValueLabel";
            this.frameValueLabel.Size = new System.Drawing.Size(64, 15);
            this.frameValueLabel.TabIndex = 0;
            this.frameValueLabel.Text = "Time Point";
            // 
            // m_frameValue
            // 
            this.m_frameValue.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_frameValue.Location = new System.Drawing.Point(120, 17);
            this.m_frameValue.Margin = new System.Windows.Forms.Padding(1);
            this.m_frameValue.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_frameValue.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_frameValue.Name = "m_frameValue";
            this.m_frameValue.Size = new System.Drawing.Size(179, 23);
            this.m_frameValue.TabIndex = 2;
            this.m_frameValue.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_frameValue.ValueChanged += new System.EventHandler(this.m_frameValue_ValueChanged);
            // 
            // transitationHeader
            // 
            this.transitationHeader.AutoSize = true;
            this.layoutpanel.SetColumnSpan(this.transitationHeader, 4);
            this.transitationHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.transitationHeader.Location = new System.Drawing.Point(4, 41);
            this.transitationHeader.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.transitationHeader.Name = "transitationHeader";
            this.transitationHeader.Size = new System.Drawing.Size(63, 13);
            this.transitationHeader.TabIndex = 4;
            this.transitationHeader.Text = "Transition";
            // 
            // durationLabel
            // 
            this.durationLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.durationLabel.AutoSize = true;
            this.durationLabel.Location = new System.Drawing.Point(23, 59);
            this.durationLabel.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.durationLabel.Name = "durationLabel";
            this.durationLabel.Size = new System.Drawing.Size(69, 15);
            this.durationLabel.TabIndex = 0;
            this.durationLabel.Text = "Duration (s)";
            // 
            // cameraLabel
            // 
            this.cameraLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.cameraLabel.AutoSize = true;
            this.cameraLabel.Location = new System.Drawing.Point(23, 84);
            this.cameraLabel.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.cameraLabel.Name = "cameraLabel";
            this.cameraLabel.Size = new System.Drawing.Size(48, 15);
            this.cameraLabel.TabIndex = 0;
            this.cameraLabel.Text = "Camera";
            // 
            // m_cameraCheckbox
            // 
            this.m_cameraCheckbox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_cameraCheckbox.AutoSize = true;
            this.m_cameraCheckbox.Location = new System.Drawing.Point(100, 84);
            this.m_cameraCheckbox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_cameraCheckbox.Name = "m_cameraCheckbox";
            this.m_cameraCheckbox.Size = new System.Drawing.Size(15, 14);
            this.m_cameraCheckbox.TabIndex = 1;
            this.m_cameraCheckbox.UseVisualStyleBackColor = true;
            this.m_cameraCheckbox.CheckedChanged += new System.EventHandler(this.OnCameraEdit);
            // 
            // m_cameraCombo
            // 
            this.m_cameraCombo.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_cameraCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_cameraCombo.FormattingEnabled = true;
            this.m_cameraCombo.Location = new System.Drawing.Point(120, 80);
            this.m_cameraCombo.Margin = new System.Windows.Forms.Padding(1);
            this.m_cameraCombo.Name = "m_cameraCombo";
            this.m_cameraCombo.Size = new System.Drawing.Size(179, 23);
            this.m_cameraCombo.TabIndex = 5;
            this.m_cameraCombo.SelectedIndexChanged += new System.EventHandler(this.OnCameraEdit);
            // 
            // m_durationValue
            // 
            this.m_durationValue.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_durationValue.Location = new System.Drawing.Point(120, 55);
            this.m_durationValue.Margin = new System.Windows.Forms.Padding(1);
            this.m_durationValue.Name = "m_durationValue";
            this.m_durationValue.Size = new System.Drawing.Size(179, 23);
            this.m_durationValue.TabIndex = 2;
            // 
            // frameLabel
            // 
            this.frameLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.frameLabel.AutoSize = true;
            this.frameLabel.Location = new System.Drawing.Point(23, 109);
            this.frameLabel.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.frameLabel.Name = "frameLabel";
            this.frameLabel.Size = new System.Drawing.Size(64, 15);
            this.frameLabel.TabIndex = 0;
            this.frameLabel.Text = "Time Point";
            // 
            // m_frameCheckbox
            // 
            this.m_frameCheckbox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_frameCheckbox.AutoSize = true;
            this.m_frameCheckbox.Location = new System.Drawing.Point(100, 109);
            this.m_frameCheckbox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_frameCheckbox.Name = "m_frameCheckbox";
            this.m_frameCheckbox.Size = new System.Drawing.Size(15, 14);
            this.m_frameCheckbox.TabIndex = 1;
            this.m_frameCheckbox.UseVisualStyleBackColor = true;
            this.m_frameCheckbox.CheckedChanged += new System.EventHandler(this.OnFrameEdit);
            // 
            // m_frameCombo
            // 
            this.m_frameCombo.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_frameCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_frameCombo.FormattingEnabled = true;
            this.m_frameCombo.Location = new System.Drawing.Point(120, 105);
            this.m_frameCombo.Margin = new System.Windows.Forms.Padding(1);
            this.m_frameCombo.Name = "m_frameCombo";
            this.m_frameCombo.Size = new System.Drawing.Size(179, 23);
            this.m_frameCombo.TabIndex = 5;
            this.m_frameCombo.SelectedIndexChanged += new System.EventHandler(this.OnFrameEdit);
            // 
            // opacityLabel
            // 
            this.opacityLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.opacityLabel.AutoSize = true;
            this.opacityLabel.Location = new System.Drawing.Point(23, 134);
            this.opacityLabel.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.opacityLabel.Name = "opacityLabel";
            this.opacityLabel.Size = new System.Drawing.Size(48, 15);
            this.opacityLabel.TabIndex = 0;
            this.opacityLabel.Text = "Opacity";
            // 
            // m_opacityCheckbox
            // 
            this.m_opacityCheckbox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_opacityCheckbox.AutoSize = true;
            this.m_opacityCheckbox.Location = new System.Drawing.Point(100, 134);
            this.m_opacityCheckbox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_opacityCheckbox.Name = "m_opacityCheckbox";
            this.m_opacityCheckbox.Size = new System.Drawing.Size(15, 14);
            this.m_opacityCheckbox.TabIndex = 1;
            this.m_opacityCheckbox.UseVisualStyleBackColor = true;
            this.m_opacityCheckbox.CheckedChanged += new System.EventHandler(this.OnOpacityEdit);
            // 
            // m_opacityCombo
            // 
            this.m_opacityCombo.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_opacityCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_opacityCombo.FormattingEnabled = true;
            this.m_opacityCombo.Location = new System.Drawing.Point(120, 130);
            this.m_opacityCombo.Margin = new System.Windows.Forms.Padding(1);
            this.m_opacityCombo.Name = "m_opacityCombo";
            this.m_opacityCombo.Size = new System.Drawing.Size(179, 23);
            this.m_opacityCombo.TabIndex = 5;
            this.m_opacityCombo.SelectedIndexChanged += new System.EventHandler(this.OnOpacityEdit);
            // 
            // slicesLabel
            // 
            this.slicesLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.slicesLabel.AutoSize = true;
            this.slicesLabel.Location = new System.Drawing.Point(23, 173);
            this.slicesLabel.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.slicesLabel.Name = "slicesLabel";
            this.slicesLabel.Size = new System.Drawing.Size(52, 15);
            this.slicesLabel.TabIndex = 0;
            this.slicesLabel.Text = "Clipping";
            // 
            // m_slicesCheckbox
            // 
            this.m_slicesCheckbox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_slicesCheckbox.AutoSize = true;
            this.m_slicesCheckbox.Location = new System.Drawing.Point(100, 173);
            this.m_slicesCheckbox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_slicesCheckbox.Name = "m_slicesCheckbox";
            this.m_slicesCheckbox.Size = new System.Drawing.Size(15, 14);
            this.m_slicesCheckbox.TabIndex = 1;
            this.m_slicesCheckbox.UseVisualStyleBackColor = true;
            this.m_slicesCheckbox.CheckedChanged += new System.EventHandler(this.OnSlicesEdit);
            // 
            // m_slicesCombo
            // 
            this.m_slicesCombo.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_slicesCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_slicesCombo.FormattingEnabled = true;
            this.m_slicesCombo.Location = new System.Drawing.Point(120, 169);
            this.m_slicesCombo.Margin = new System.Windows.Forms.Padding(1);
            this.m_slicesCombo.Name = "m_slicesCombo";
            this.m_slicesCombo.Size = new System.Drawing.Size(179, 23);
            this.m_slicesCombo.TabIndex = 5;
            this.m_slicesCombo.SelectedIndexChanged += new System.EventHandler(this.OnSlicesEdit);
            // 
            // cameraImage
            // 
            this.cameraImage.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.cameraImage.Image = global::calnera.eveviewer.Properties.Resources.keyframe_camera;
            this.cameraImage.Location = new System.Drawing.Point(7, 83);
            this.cameraImage.Margin = new System.Windows.Forms.Padding(0);
            this.cameraImage.Name = "cameraImage";
            this.cameraImage.Size = new System.Drawing.Size(16, 16);
            this.cameraImage.TabIndex = 6;
            // 
            // frameImage
            // 
            this.frameImage.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.frameImage.Image = global::calnera.eveviewer.Properties.Resources.keyframe_frame;
            this.frameImage.Location = new System.Drawing.Point(7, 108);
            this.frameImage.Margin = new System.Windows.Forms.Padding(0);
            this.frameImage.Name = "frameImage";
            this.frameImage.Size = new System.Drawing.Size(16, 16);
            this.frameImage.TabIndex = 6;
            // 
            // opacityImage
            // 
            this.opacityImage.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.opacityImage.Image = global::calnera.eveviewer.Properties.Resources.keyframe_opacity;
            this.opacityImage.Location = new System.Drawing.Point(7, 133);
            this.opacityImage.Margin = new System.Windows.Forms.Padding(0);
            this.opacityImage.Name = "opacityImage";
            this.opacityImage.Size = new System.Drawing.Size(16, 16);
            this.opacityImage.TabIndex = 6;
            // 
            // slicesImage
            // 
            this.slicesImage.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.slicesImage.Image = global::calnera.eveviewer.Properties.Resources.keyframe_slices;
            this.slicesImage.Location = new System.Drawing.Point(7, 172);
            this.slicesImage.Margin = new System.Windows.Forms.Padding(0);
            this.slicesImage.Name = "slicesImage";
            this.slicesImage.Size = new System.Drawing.Size(16, 16);
            this.slicesImage.TabIndex = 6;
            // 
            // KeyFrameEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.layoutpanel);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "KeyFrameEditor";
            this.Size = new System.Drawing.Size(304, 210);
            this.layoutpanel.ResumeLayout(false);
            this.layoutpanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_frameValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_durationValue)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel layoutpanel;
        private System.Windows.Forms.Label frameValueLabel;
        private System.Windows.Forms.NumericUpDown m_frameValue;
        private System.Windows.Forms.Label keyframeHeader;
        private System.Windows.Forms.Label transitationHeader;
        private System.Windows.Forms.Label frameLabel;
        private System.Windows.Forms.Label opacityLabel;
        private System.Windows.Forms.CheckBox m_frameCheckbox;
        private System.Windows.Forms.CheckBox m_opacityCheckbox;
        private System.Windows.Forms.Label slicesLabel;
        private System.Windows.Forms.CheckBox m_slicesCheckbox;
        private BrowserControls.SafeComboBox m_frameCombo;
        private BrowserControls.SafeComboBox m_opacityCombo;
        private BrowserControls.SafeComboBox m_slicesCombo;
        private System.Windows.Forms.Label durationLabel;
        private System.Windows.Forms.NumericUpDown m_durationValue;
        private System.Windows.Forms.Label cameraLabel;
        private BrowserControls.SafeComboBox m_cameraCombo;
        private System.Windows.Forms.Label cameraImage;
        private System.Windows.Forms.Label frameImage;
        private System.Windows.Forms.Label opacityImage;
        private System.Windows.Forms.Label slicesImage;
        private System.Windows.Forms.CheckBox m_cameraCheckbox;
    }
}
