namespace calnera.vision.ui.wpf.deprecated
{
    using BrowserControls;

    /// <summary>
    /// Represents a user interface that allows user to work with building blocs user properties of type kernel like blur
    /// </summary>
    public partial class KernelPropertyView : PropertyView
    {
        /// <inheritdoc />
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
            this.m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_unitComboBox = new BrowserControls.ComboBoxLight();
            this.m_activeStateCheckBox = new System.Windows.Forms.CheckBox();
            this.m_propertyLabel = new System.Windows.Forms.Label();
            this.m_textBox = new calnera.analysisui.settings.AutoSubmitTextBox();
            this.m_toolCheckBoxButton = new System.Windows.Forms.CheckBox();
            this.m_lockButton = new System.Windows.Forms.Button();
            this.legendPanel = new System.Windows.Forms.Panel();
            this.m_minimumLabel = new System.Windows.Forms.Label();
            this.m_maximumLabel = new System.Windows.Forms.Label();
            this.m_slider = new calnera.vision.ui.wpf.deprecated.ComplexityRangeSlider();
            this.m_layoutPanel.SuspendLayout();
            this.legendPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_layoutPanel
            // 
            this.m_layoutPanel.AutoSize = true;
            this.m_layoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_layoutPanel.ColumnCount = 8;
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 4F));
            this.m_layoutPanel.Controls.Add(this.m_unitComboBox, 4, 0);
            this.m_layoutPanel.Controls.Add(this.m_activeStateCheckBox, 0, 0);
            this.m_layoutPanel.Controls.Add(this.m_propertyLabel, 1, 0);
            this.m_layoutPanel.Controls.Add(this.m_textBox, 3, 0);
            this.m_layoutPanel.Controls.Add(this.m_toolCheckBoxButton, 5, 0);
            this.m_layoutPanel.Controls.Add(this.m_lockButton, 6, 0);
            this.m_layoutPanel.Controls.Add(this.legendPanel, 3, 2);
            this.m_layoutPanel.Controls.Add(this.m_slider, 2, 1);
            this.m_layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_layoutPanel.Location = new System.Drawing.Point(0, 0);
            this.m_layoutPanel.Name = "m_layoutPanel";
            this.m_layoutPanel.RowCount = 3;
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 17F));
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 14F));
            this.m_layoutPanel.Size = new System.Drawing.Size(211, 58);
            this.m_layoutPanel.TabIndex = 0;
            // 
            // m_unitComboBox
            // 
            this.m_unitComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_unitComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_unitComboBox.FormattingEnabled = true;
            this.m_unitComboBox.Items.AddRange(new object[] {
            "mm",
            "px"});
            this.m_unitComboBox.Location = new System.Drawing.Point(111, 3);
            this.m_unitComboBox.Margin = new System.Windows.Forms.Padding(2, 3, 3, 3);
            this.m_unitComboBox.MaximumSize = new System.Drawing.Size(45, 0);
            this.m_unitComboBox.MinimumSize = new System.Drawing.Size(45, 0);
            this.m_unitComboBox.Name = "m_unitComboBox";
            this.m_unitComboBox.Size = new System.Drawing.Size(45, 21);
            this.m_unitComboBox.TabIndex = 3;
            this.m_unitComboBox.SelectedIndexChanged += new System.EventHandler(this.m_unitComboBox_SelectedIndexChanged);
            // 
            // m_activeStateCheckBox
            // 
            this.m_activeStateCheckBox.AutoSize = true;
            this.m_activeStateCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_activeStateCheckBox.Location = new System.Drawing.Point(3, 5);
            this.m_activeStateCheckBox.Margin = new System.Windows.Forms.Padding(3, 5, 0, 3);
            this.m_activeStateCheckBox.MaximumSize = new System.Drawing.Size(16, 0);
            this.m_activeStateCheckBox.Name = "m_activeStateCheckBox";
            this.m_activeStateCheckBox.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.m_activeStateCheckBox.Size = new System.Drawing.Size(16, 19);
            this.m_activeStateCheckBox.TabIndex = 0;
            this.m_activeStateCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_propertyLabel
            // 
            this.m_propertyLabel.AutoSize = true;
            this.m_layoutPanel.SetColumnSpan(this.m_propertyLabel, 2);
            this.m_propertyLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_propertyLabel.Location = new System.Drawing.Point(22, 0);
            this.m_propertyLabel.Name = "m_propertyLabel";
            this.m_propertyLabel.Size = new System.Drawing.Size(75, 27);
            this.m_propertyLabel.TabIndex = 1;
            this.m_propertyLabel.Text = "Property Label";
            this.m_propertyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_textBox
            // 
            this.m_textBox.AcceptsReturn = true;
            this.m_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_textBox.Location = new System.Drawing.Point(103, 3);
            this.m_textBox.Margin = new System.Windows.Forms.Padding(3, 3, 2, 3);
            this.m_textBox.MaximumSize = new System.Drawing.Size(0, 21);
            this.m_textBox.MinimumSize = new System.Drawing.Size(4, 21);
            this.m_textBox.Name = "m_textBox";
            this.m_textBox.Size = new System.Drawing.Size(4, 20);
            this.m_textBox.TabIndex = 2;
            this.m_textBox.Text = "128";
            this.m_textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_textBox.TimeInMilliSecondsForEvent = TimeInMilliSecondsForToolTipUpdate;
            this.m_textBox.TextSubmitted += new System.EventHandler(this.m_textBox_TextSubmitted);
            // 
            // m_toolCheckBoxButton
            // 
            this.m_toolCheckBoxButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.m_toolCheckBoxButton.AutoSize = true;
            this.m_toolCheckBoxButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_toolCheckBoxButton.Image = global::calnera.analysis.ui.Properties.Resources.intensity_tool_icon_16;
            this.m_toolCheckBoxButton.Location = new System.Drawing.Point(159, 2);
            this.m_toolCheckBoxButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_toolCheckBoxButton.MaximumSize = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.MinimumSize = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
            this.m_toolCheckBoxButton.Size = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.TabIndex = 4;
            this.m_toolCheckBoxButton.UseVisualStyleBackColor = true;
            this.m_toolCheckBoxButton.VisibleChanged += new System.EventHandler(this.m_ButtonVisibleChanged);
            // 
            // m_lockButton
            // 
            this.m_lockButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_lockButton.Image = global::calnera.analysis.ui.Properties.Resources.Link;
            this.m_lockButton.Location = new System.Drawing.Point(183, 2);
            this.m_lockButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_lockButton.MaximumSize = new System.Drawing.Size(22, 23);
            this.m_lockButton.MinimumSize = new System.Drawing.Size(22, 23);
            this.m_lockButton.Name = "m_lockButton";
            this.m_lockButton.Size = new System.Drawing.Size(22, 23);
            this.m_lockButton.TabIndex = 5;
            this.m_lockButton.UseVisualStyleBackColor = true;
            this.m_lockButton.VisibleChanged += new System.EventHandler(this.m_ButtonVisibleChanged);
            this.m_lockButton.Visible = false;
            // 
            // legendPanel
            // 
            this.m_layoutPanel.SetColumnSpan(this.legendPanel, 5);
            this.legendPanel.Controls.Add(this.m_minimumLabel);
            this.legendPanel.Controls.Add(this.m_maximumLabel);
            this.legendPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.legendPanel.Location = new System.Drawing.Point(100, 44);
            this.legendPanel.Margin = new System.Windows.Forms.Padding(0);
            this.legendPanel.Name = "legendPanel";
            this.legendPanel.Size = new System.Drawing.Size(111, 14);
            this.legendPanel.TabIndex = 7;
            // 
            // m_minimumLabel
            // 
            this.m_minimumLabel.AutoSize = true;
            this.m_minimumLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_minimumLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.m_minimumLabel.Location = new System.Drawing.Point(0, 0);
            this.m_minimumLabel.Margin = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.m_minimumLabel.Name = "m_minimumLabel";
            this.m_minimumLabel.Size = new System.Drawing.Size(13, 13);
            this.m_minimumLabel.TabIndex = 0;
            this.m_minimumLabel.Text = "0";
            this.m_minimumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_maximumLabel
            // 
            this.m_maximumLabel.AutoSize = true;
            this.m_maximumLabel.Dock = System.Windows.Forms.DockStyle.Right;
            this.m_maximumLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.m_maximumLabel.Location = new System.Drawing.Point(84, 0);
            this.m_maximumLabel.Margin = new System.Windows.Forms.Padding(0);
            this.m_maximumLabel.Name = "m_maximumLabel";
            this.m_maximumLabel.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.m_maximumLabel.Size = new System.Drawing.Size(27, 13);
            this.m_maximumLabel.TabIndex = 1;
            this.m_maximumLabel.Text = "255";
            this.m_maximumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_slider
            // 
            this.m_slider.AutoSize = true;
            this.m_slider.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_layoutPanel.SetColumnSpan(this.m_slider, 6);
            this.m_slider.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_slider.Font = new System.Drawing.Font("Segoe UI", 7F);
            this.m_slider.IsEditEnabled = false;
            this.m_slider.LeftValue = 0;
            this.m_slider.Location = new System.Drawing.Point(95, 27);
            this.m_slider.Margin = new System.Windows.Forms.Padding(0);
            this.m_slider.Maximum = 255;
            this.m_slider.MaximumSize = new System.Drawing.Size(0, 20);
            this.m_slider.Name = "m_slider";
            this.m_slider.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.m_slider.RangeColor = System.Drawing.SystemColors.ControlLight;
            this.m_slider.RangeGradientEnabled = false;
            this.m_slider.RangeStyle = BrowserControls.SliderControl.RangeSliderStyle.LeftEnabled;
            this.m_slider.RightValue = 255;
            this.m_slider.ScaleType = BrowserControls.SliderControl.SliderScale.Linear;
            this.m_slider.Size = new System.Drawing.Size(116, 17);
            this.m_slider.TabIndex = 6;
            this.m_slider.TickFrequency = 5;
            this.m_slider.TrackGradientStartColor = System.Drawing.Color.White;
            this.m_slider.TrackGradientStopColor = System.Drawing.Color.White;
            this.m_slider.TrackHighlightColor = System.Drawing.SystemColors.ButtonShadow;
            this.m_slider.TrackShadowColor = System.Drawing.SystemColors.ButtonShadow;
            this.m_slider.Value = 128;
            this.m_slider.ValueLockedInRange = false;
            this.m_slider.ValueToLabelConversion = null;
            this.m_slider.ValueChanged += new System.EventHandler(this.m_slider_ValueChanged);
            this.m_slider.ValueChanging += new System.EventHandler(this.m_slider_ValueChanging);
            // 
            // KernelPropertyView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_layoutPanel);
            this.Name = "KernelPropertyView";
            this.Size = new System.Drawing.Size(211, 58);
            this.m_layoutPanel.ResumeLayout(false);
            this.m_layoutPanel.PerformLayout();
            this.legendPanel.ResumeLayout(false);
            this.legendPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel m_layoutPanel;
        private System.Windows.Forms.Label m_propertyLabel;
        private calnera.analysisui.settings.AutoSubmitTextBox m_textBox;
        private ComplexityRangeSlider m_slider;
        private System.Windows.Forms.CheckBox m_activeStateCheckBox;
        private System.Windows.Forms.Panel legendPanel;
        private System.Windows.Forms.Label m_minimumLabel;
        private System.Windows.Forms.Label m_maximumLabel;
        private System.Windows.Forms.CheckBox m_toolCheckBoxButton;
        private System.Windows.Forms.Button m_lockButton;
        protected ComboBoxLight m_unitComboBox;
    }
}
