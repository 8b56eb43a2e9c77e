using calnera.objectstore.styles;
using BrowserControls;
using BrowserControls.SegmentedControl;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.analysisui.controls
{
    partial class PreviewSettings
    {
        private class PercentConverter : SliderControl.ValueToLabelConverter
        {
            public string getAsString(int value)
            {
                return $"{value} %";
            }
        }

        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PreviewSettings));
            BrowserControls.SegmentedControl.Segment segment1 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment segment2 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment segment3 = new BrowserControls.SegmentedControl.Segment();
            m_layout = new System.Windows.Forms.TableLayoutPanel();
            m_previewLabel = new System.Windows.Forms.Label();
            m_ts = new BrowserToolStrip();
            m_resetButton = new ToolStripButton();
            m_performanceLabel = new System.Windows.Forms.Label();
            m_accuracySlider = new BrowserControls.SliderControl();
            m_speedLabel = new System.Windows.Forms.Label();
            m_accuracyLabel = new System.Windows.Forms.Label();
            m_layersLabel = new Label();
            m_layersComboBox = new BrowserControls.ComboBoxLight();
            m_projectionLabel = new System.Windows.Forms.Label();
            m_projectionSlider = new BrowserControls.SliderControl();
            m_useOutputStyleCheckBox = new System.Windows.Forms.CheckBox();
            m_colorLabel = new System.Windows.Forms.Label();
            m_colorPanel = new System.Windows.Forms.Panel();
            m_colorInfo = new System.Windows.Forms.Panel();
            m_colorMode = new System.Windows.Forms.Label();
            m_colorButton = new System.Windows.Forms.CheckBox();
            m_displayStyleLabel = new System.Windows.Forms.Label();
            m_displayStyleSegmentedControl = new BrowserControls.SegmentedControl.SegmentedControl();
            m_opacityLabel = new System.Windows.Forms.Label();
            m_opacitySlider = new BrowserControls.SliderControl();
            m_showFilteredCheckBox = new System.Windows.Forms.CheckBox();
            m_moreSettingsButton = new BrowserControls.ImageToggleButton();
            m_separator = new Panel();
            m_tooltip = new ToolTip(this.components);
            this.m_layout.SuspendLayout();
            this.m_ts.SuspendLayout();
            this.m_colorPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_layout
            // 
            this.m_layout.ColumnCount = 3;
            this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 97F));
            this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layout.Controls.Add(this.m_previewLabel, 0, 0);
            this.m_layout.Controls.Add(this.m_ts, 1, 0);
            this.m_layout.Controls.Add(this.m_performanceLabel, 0, 1);
            this.m_layout.Controls.Add(this.m_accuracySlider, 1, 1);
            this.m_layout.Controls.Add(this.m_speedLabel, 1, 2);
            this.m_layout.Controls.Add(this.m_accuracyLabel, 2, 2);
            this.m_layout.Controls.Add(this.m_layersLabel, 0, 4);
            this.m_layout.Controls.Add(this.m_layersComboBox, 1, 4);
            this.m_layout.Controls.Add(this.m_projectionLabel, 0, 3);
            this.m_layout.Controls.Add(this.m_projectionSlider, 1, 3);
            this.m_layout.Controls.Add(this.m_useOutputStyleCheckBox, 0, 5);
            this.m_layout.Controls.Add(this.m_colorLabel, 0, 6);
            this.m_layout.Controls.Add(this.m_colorPanel, 1, 6);
            this.m_layout.Controls.Add(this.m_displayStyleLabel, 0, 7);
            this.m_layout.Controls.Add(this.m_displayStyleSegmentedControl, 1, 7);
            this.m_layout.Controls.Add(this.m_opacityLabel, 0, 8);
            this.m_layout.Controls.Add(this.m_opacitySlider, 1, 8);
            this.m_layout.Controls.Add(this.m_showFilteredCheckBox, 0, 9);
            this.m_layout.Controls.Add(this.m_moreSettingsButton, 0, 10);
            this.m_layout.Controls.Add(this.m_separator, 0, 11);
            this.m_layout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_layout.Location = new System.Drawing.Point(0, 0);
            this.m_layout.Margin = new System.Windows.Forms.Padding(4, 0, 4, 3);
            this.m_layout.Name = "m_layout";
            this.m_layout.RowCount = 13;
            this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_layout.Size = new System.Drawing.Size(350, 292);
            this.m_layout.TabIndex = 0;
            // 
            // m_previewLabel
            // 
            this.m_previewLabel.AutoSize = true;
            this.m_previewLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_previewLabel.Location = new System.Drawing.Point(8, 4);
            this.m_previewLabel.Margin = new System.Windows.Forms.Padding(8, 4, 4, 8);
            this.m_previewLabel.Name = "m_previewLabel";
            this.m_previewLabel.Size = new System.Drawing.Size(85, 15);
            this.m_previewLabel.TabIndex = 0;
            this.m_previewLabel.Text = "Preview";
            // 
            // m_ts
            // 
            this.m_layout.SetColumnSpan(this.m_ts, 2);
            this.m_ts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_ts.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_ts.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_resetButton});
            this.m_ts.Location = new System.Drawing.Point(97, 0);
            this.m_ts.Margin = new System.Windows.Forms.Padding(0, 0, 10, 0);
            this.m_ts.Name = "m_ts";
            this.m_ts.Padding = new System.Windows.Forms.Padding(0);
            this.m_ts.Size = new System.Drawing.Size(243, 27);
            this.m_ts.TabIndex = 1;
            // 
            // m_resetButton
            // 
            this.m_resetButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.m_resetButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_resetButton.Image = global::calnera.analysisui.Resources.OperationPartResources.icon_reset;
            this.m_resetButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_resetButton.Name = "m_resetButton";
            this.m_resetButton.Size = new System.Drawing.Size(23, 24);
            this.m_resetButton.Text = "Reset all preview settings";
            this.m_resetButton.Click += new System.EventHandler(this.m_resetButton_Click);
            // 
            // m_performanceLabel
            // 
            this.m_performanceLabel.AutoSize = true;
            this.m_performanceLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_performanceLabel.Location = new System.Drawing.Point(8, 31);
            this.m_performanceLabel.Margin = new System.Windows.Forms.Padding(8, 4, 4, 8);
            this.m_performanceLabel.Name = "m_performanceLabel";
            this.m_layout.SetRowSpan(this.m_performanceLabel, 2);
            this.m_performanceLabel.Size = new System.Drawing.Size(85, 35);
            this.m_performanceLabel.TabIndex = 4;
            this.m_performanceLabel.Text = "Performance:";
            this.m_tooltip.SetToolTip(this.m_performanceLabel, resources.GetString("m_performanceLabel.ToolTip"));
            // 
            // m_accuracySlider
            //
            this.m_accuracySlider.Alignment = SliderControl.TrackAlignment.Centered;
            this.m_layout.SetColumnSpan(this.m_accuracySlider, 2);
            this.m_accuracySlider.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_accuracySlider.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.m_accuracySlider.IsEditEnabled = true;
            this.m_accuracySlider.LeftValue = 0;
            this.m_accuracySlider.Location = new System.Drawing.Point(97, 31);
            this.m_accuracySlider.Margin = new System.Windows.Forms.Padding(0, 4, 4, 0);
            this.m_accuracySlider.Maximum = 100;
            this.m_accuracySlider.Name = "m_accuracySlider";
            this.m_accuracySlider.RightValue = 100;
            this.m_accuracySlider.Size = new System.Drawing.Size(249, 16);
            this.m_accuracySlider.TabIndex = 5;
            this.m_accuracySlider.TickStyle = System.Windows.Forms.TickStyle.None;
            this.m_tooltip.SetToolTip(this.m_accuracySlider, resources.GetString("m_accuracySlider.ToolTip"));
            this.m_accuracySlider.Value = 50;
            this.m_accuracySlider.ValueToLabelConversion = null;
            this.m_accuracySlider.ValueChanged += new System.EventHandler(this.m_accuracySlider_ValueChanged);
            // 
            // m_speedLabel
            //
            this.m_speedLabel.AutoSize = true;
            this.m_speedLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_speedLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.m_speedLabel.Location = new System.Drawing.Point(105, 51);
            this.m_speedLabel.Margin = new System.Windows.Forms.Padding(8, 4, 4, 8);
            this.m_speedLabel.Name = "m_speedLabel";
            this.m_speedLabel.Size = new System.Drawing.Size(169, 15);
            this.m_speedLabel.TabIndex = 21;
            this.m_speedLabel.Text = "Speed";
            this.m_tooltip.SetToolTip(this.m_speedLabel, resources.GetString("m_speedLabel.ToolTip"));
            // 
            // m_accuracyLabel
            // 
            this.m_accuracyLabel.AutoSize = true;
            this.m_accuracyLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_accuracyLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.m_accuracyLabel.Location = new System.Drawing.Point(286, 51);
            this.m_accuracyLabel.Margin = new System.Windows.Forms.Padding(8, 4, 8, 8);
            this.m_accuracyLabel.Name = "m_accuracyLabel";
            this.m_accuracyLabel.Size = new System.Drawing.Size(56, 15);
            this.m_accuracyLabel.TabIndex = 20;
            this.m_accuracyLabel.Text = "Accuracy";
            this.m_tooltip.SetToolTip(this.m_accuracyLabel, resources.GetString("m_accuracyLabel.ToolTip"));
            // 
            // m_layersLabel
            // 
            this.m_layersLabel.AutoSize = true;
            this.m_layersLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_layersLabel.Location = new System.Drawing.Point(8, 105);
            this.m_layersLabel.Margin = new System.Windows.Forms.Padding(8, 4, 4, 8);
            this.m_layersLabel.Name = "m_layersLabel";
            this.m_layersLabel.Size = new System.Drawing.Size(85, 15);
            this.m_layersLabel.TabIndex = 2;
            this.m_layersLabel.Text = "Layer:";
            // 
            // m_layersComboBox
            // 
            this.m_layout.SetColumnSpan(this.m_layersComboBox, 2);
            this.m_layersComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_layersComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_layersComboBox.FormattingEnabled = true;
            this.m_layersComboBox.Location = new System.Drawing.Point(105, 101);
            this.m_layersComboBox.Margin = new System.Windows.Forms.Padding(8, 0, 12, 3);
            this.m_layersComboBox.Name = "m_layersComboBox";
            this.m_layersComboBox.Size = new System.Drawing.Size(233, 23);
            this.m_layersComboBox.TabIndex = 3;
            this.m_tooltip.SetToolTip(this.m_layersComboBox, "Select a layer to investigate results of different stages of the operation.");
            // 
            // m_projectionLabel
            // 
            this.m_projectionLabel.AutoSize = true;
            this.m_projectionLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_projectionLabel.Location = new System.Drawing.Point(8, 78);
            this.m_projectionLabel.Margin = new System.Windows.Forms.Padding(8, 4, 4, 8);
            this.m_projectionLabel.Name = "m_projectionLabel";
            this.m_projectionLabel.Size = new System.Drawing.Size(74, 15);
            this.m_projectionLabel.TabIndex = 6;
            this.m_projectionLabel.Text = "Z Projection:";
            this.m_tooltip.SetToolTip(this.m_projectionLabel, "Display trace points and sections even if they are not on the current plane,\r\nbut" +
        " are located above or below. The higher the Z Projection value is,\r\nthe more po" +
        "ints and sections are shown. ");
            // 
            // m_projectionSlider
            //
            this.m_projectionSlider.Alignment = SliderControl.TrackAlignment.Centered;
            this.m_layout.SetColumnSpan(this.m_projectionSlider, 2);
            this.m_projectionSlider.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_projectionSlider.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.m_projectionSlider.IsEditEnabled = true;
            this.m_projectionSlider.LeftValue = 0;
            this.m_projectionSlider.Location = new System.Drawing.Point(97, 78);
            this.m_projectionSlider.Margin = new System.Windows.Forms.Padding(0, 4, 4, 0);
            this.m_projectionSlider.Maximum = 100;
            this.m_projectionSlider.Name = "m_projectionSlider";
            this.m_projectionSlider.RightValue = 100;
            this.m_projectionSlider.ShowCurrentValueToolTip = true;
            this.m_projectionSlider.Size = new System.Drawing.Size(249, 23);
            this.m_projectionSlider.TabIndex = 7;
            this.m_projectionSlider.TickStyle = System.Windows.Forms.TickStyle.None;
            this.m_tooltip.SetToolTip(this.m_projectionSlider, "Display trace points and sections even if they are not on the current plane,\r\nbut" +
        " are located above or below. The higher the Z Projection value is,\r\nthe more po" +
        "ints and sections are shown.");
            this.m_projectionSlider.Value = 50;
            this.m_projectionSlider.ValueToLabelConversion = null;
            this.m_projectionSlider.ValueChanged += new System.EventHandler(this.m_projectionSlider_ValueChanging);
            this.m_projectionSlider.ValueChanging += new System.EventHandler(this.m_projectionSlider_ValueChanging);
            // 
            // m_useOutputStyleCheckBox
            // 
            this.m_useOutputStyleCheckBox.AutoSize = true;
            this.m_layout.SetColumnSpan(this.m_useOutputStyleCheckBox, 3);
            this.m_useOutputStyleCheckBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_useOutputStyleCheckBox.Location = new System.Drawing.Point(8, 132);
            this.m_useOutputStyleCheckBox.Margin = new System.Windows.Forms.Padding(8, 4, 4, 4);
            this.m_useOutputStyleCheckBox.Name = "m_useOutputStyleCheckBox";
            this.m_useOutputStyleCheckBox.Size = new System.Drawing.Size(173, 19);
            this.m_useOutputStyleCheckBox.TabIndex = 8;
            this.m_useOutputStyleCheckBox.Text = "Use output style for preview";
            this.m_useOutputStyleCheckBox.UseVisualStyleBackColor = true;
            this.m_useOutputStyleCheckBox.CheckedChanged += new System.EventHandler(this.m_useOutputStyleCheckBox_CheckedChanged);
            // 
            // m_colorLabel
            // 
            this.m_colorLabel.AutoSize = true;
            this.m_colorLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_colorLabel.Location = new System.Drawing.Point(8, 159);
            this.m_colorLabel.Margin = new System.Windows.Forms.Padding(8, 4, 4, 8);
            this.m_colorLabel.Name = "m_colorLabel";
            this.m_colorLabel.Size = new System.Drawing.Size(85, 15);
            this.m_colorLabel.TabIndex = 9;
            this.m_colorLabel.Text = "Color:";
            this.m_tooltip.SetToolTip(this.m_colorLabel, "Select the color of the objects.");
            // 
            // m_colorPanel
            // 
            this.m_layout.SetColumnSpan(this.m_colorPanel, 2);
            this.m_colorPanel.Controls.Add(this.m_colorInfo);
            this.m_colorPanel.Controls.Add(this.m_colorMode);
            this.m_colorPanel.Controls.Add(this.m_colorButton);
            this.m_colorPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_colorPanel.Location = new System.Drawing.Point(97, 155);
            this.m_colorPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_colorPanel.Name = "m_colorPanel";
            this.m_colorPanel.Size = new System.Drawing.Size(253, 27);
            this.m_colorPanel.TabIndex = 19;
            // 
            // m_colorInfo
            // 
            this.m_colorInfo.BackgroundImage = global::calnera.analysisui.Resources.OperationPartResources.Help_12x12;
            this.m_colorInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_colorInfo.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_colorInfo.Location = new System.Drawing.Point(232, 0);
            this.m_colorInfo.Name = "m_colorInfo";
            this.m_colorInfo.Size = new System.Drawing.Size(21, 27);
            this.m_colorInfo.TabIndex = 1;
            this.m_tooltip.SetToolTip(this.m_colorInfo, "If you want to see only one class random colored, please deselect the other class" +
        "es in the output section of this operation");
            // 
            // m_colorMode
            // 
            this.m_colorMode.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_colorMode.Location = new System.Drawing.Point(27, 0);
            this.m_colorMode.Margin = new System.Windows.Forms.Padding(3);
            this.m_colorMode.Name = "m_colorMode";
            this.m_colorMode.Size = new System.Drawing.Size(205, 27);
            this.m_colorMode.TabIndex = 2;
            this.m_colorMode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_colorButton
            // 
            this.m_colorButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.m_colorButton.AutoCheck = false;
            this.m_colorButton.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_colorButton.FlatAppearance.BorderSize = 0;
            this.m_colorButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_colorButton.Location = new System.Drawing.Point(0, 0);
            this.m_colorButton.Name = "m_colorButton";
            this.m_colorButton.Size = new System.Drawing.Size(27, 27);
            this.m_colorButton.TabIndex = 0;
            this.m_tooltip.SetToolTip(this.m_colorButton, "Select the color of the objects.");
            this.m_colorButton.UseVisualStyleBackColor = true;
            this.m_colorButton.Click += new System.EventHandler(this.m_colorButton_Click);
            // 
            // m_displayStyleLabel
            // 
            this.m_displayStyleLabel.AutoSize = true;
            this.m_displayStyleLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_displayStyleLabel.Location = new System.Drawing.Point(8, 186);
            this.m_displayStyleLabel.Margin = new System.Windows.Forms.Padding(8, 4, 4, 8);
            this.m_displayStyleLabel.Name = "m_displayStyleLabel";
            this.m_displayStyleLabel.Size = new System.Drawing.Size(48, 15);
            this.m_displayStyleLabel.TabIndex = 12;
            this.m_displayStyleLabel.Text = "Display:";
            this.m_tooltip.SetToolTip(this.m_displayStyleLabel, "Select a visualization for traces.");
            // 
            // m_displayStyleSegmentedControl
            // 
            this.m_displayStyleSegmentedControl.Centered = false;
            this.m_layout.SetColumnSpan(this.m_displayStyleSegmentedControl, 2);
            this.m_displayStyleSegmentedControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_displayStyleSegmentedControl.ImageMargins = new System.Windows.Forms.Padding(0, 0, 0, 5);
            this.m_displayStyleSegmentedControl.Location = new System.Drawing.Point(103, 184);
            this.m_displayStyleSegmentedControl.Margin = new System.Windows.Forms.Padding(6, 2, 3, 0);
            this.m_displayStyleSegmentedControl.Name = "m_displayStyleSegmentedControl";
            segment1.Label = "Cone";
            segment1.Width = 56;
            segment2.Label = "Approximation";
            segment2.Width = 107;
            segment3.Label = "Skeleton";
            segment3.Width = 76;
            this.m_displayStyleSegmentedControl.Segments.Add(segment1);
            this.m_displayStyleSegmentedControl.Segments.Add(segment2);
            this.m_displayStyleSegmentedControl.Segments.Add(segment3);
            this.m_displayStyleSegmentedControl.SelectedIndex = 0;
            this.m_displayStyleSegmentedControl.Size = new System.Drawing.Size(244, 25);
            this.m_displayStyleSegmentedControl.TabIndex = 13;
            this.m_tooltip.SetToolTip(this.m_displayStyleSegmentedControl, "Select a visualization for traces.");
            this.m_displayStyleSegmentedControl.SelectionChanged += new BrowserControls.SegmentedControl.SelectionChangedEventHandler(this.m_displayStyleSegmentedControl_SelectionChanged);
            // 
            // m_opacityLabel
            // 
            this.m_opacityLabel.AutoSize = true;
            this.m_opacityLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_opacityLabel.Location = new System.Drawing.Point(8, 213);
            this.m_opacityLabel.Margin = new System.Windows.Forms.Padding(8, 4, 4, 8);
            this.m_opacityLabel.Name = "m_opacityLabel";
            this.m_opacityLabel.Size = new System.Drawing.Size(85, 15);
            this.m_opacityLabel.TabIndex = 10;
            this.m_opacityLabel.Text = "Opacity:";
            this.m_tooltip.SetToolTip(this.m_opacityLabel, "Adapt the transparency of the preview.");
            // 
            // m_opacitySlider
            //
            this.m_opacitySlider.Alignment = SliderControl.TrackAlignment.Centered;
            this.m_layout.SetColumnSpan(this.m_opacitySlider, 2);
            this.m_opacitySlider.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_opacitySlider.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.m_opacitySlider.IsEditEnabled = true;
            this.m_opacitySlider.LeftValue = 0;
            this.m_opacitySlider.Location = new System.Drawing.Point(97, 213);
            this.m_opacitySlider.Margin = new System.Windows.Forms.Padding(0, 4, 4, 0);
            this.m_opacitySlider.Maximum = 100;
            this.m_opacitySlider.Name = "m_opacitySlider";
            this.m_opacitySlider.RightValue = 100;
            this.m_opacitySlider.ShowCurrentValueToolTip = true;
            this.m_opacitySlider.Size = new System.Drawing.Size(249, 23);
            this.m_opacitySlider.TabIndex = 11;
            this.m_opacitySlider.TickStyle = System.Windows.Forms.TickStyle.None;
            this.m_tooltip.SetToolTip(this.m_opacitySlider, "Adapt the transparency of the preview.");
            this.m_opacitySlider.Value = 50;
            this.m_opacitySlider.ValueToLabelConversion = null;
            this.m_opacitySlider.ValueChanged += new System.EventHandler(this.m_opacitySlider_ValueChanging);
            this.m_opacitySlider.ValueChanging += new System.EventHandler(this.m_opacitySlider_ValueChanging);
            // 
            // m_showFilteredCheckBox
            // 
            this.m_showFilteredCheckBox.AutoSize = true;
            this.m_layout.SetColumnSpan(this.m_showFilteredCheckBox, 3);
            this.m_showFilteredCheckBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_showFilteredCheckBox.Location = new System.Drawing.Point(8, 240);
            this.m_showFilteredCheckBox.Margin = new System.Windows.Forms.Padding(8, 4, 4, 4);
            this.m_showFilteredCheckBox.Name = "m_showFilteredCheckBox";
            this.m_showFilteredCheckBox.Size = new System.Drawing.Size(145, 19);
            this.m_showFilteredCheckBox.TabIndex = 14;
            this.m_showFilteredCheckBox.Text = "Show filtered out parts";
            this.m_tooltip.SetToolTip(this.m_showFilteredCheckBox, resources.GetString("m_showFilteredCheckBox.ToolTip"));
            this.m_showFilteredCheckBox.UseVisualStyleBackColor = true;
            this.m_showFilteredCheckBox.CheckedChanged += new System.EventHandler(this.m_showFilteredCheckBox_CheckedChanged);
            // 
            // m_moreSettingsButton
            // 
            this.m_moreSettingsButton.AccessibleName = "MoreSettingsButton";
            this.m_moreSettingsButton.AutoToggle = false;
            this.m_layout.SetColumnSpan(this.m_moreSettingsButton, 3);
            this.m_moreSettingsButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.m_moreSettingsButton.Location = new System.Drawing.Point(310, 266);
            this.m_moreSettingsButton.Margin = new System.Windows.Forms.Padding(0, 3, 12, 3);
            this.m_moreSettingsButton.Name = "m_moreSettingsButton";
            this.m_moreSettingsButton.OwnsImages = false;
            this.m_moreSettingsButton.Size = new System.Drawing.Size(28, 21);
            this.m_moreSettingsButton.TabIndex = 15;
            this.m_moreSettingsButton.Text = "MoreSettingsButton";
            this.m_tooltip.SetToolTip(this.m_moreSettingsButton, "Show advanced settings");
            this.m_moreSettingsButton.Click += new System.EventHandler(this.m_moreSettingsButton_Click);
            // 
            // m_separator
            // 
            this.m_separator.BackColor = System.Drawing.SystemColors.ControlDark;
            this.m_layout.SetColumnSpan(this.m_separator, 3);
            this.m_separator.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_separator.Location = new System.Drawing.Point(0, 290);
            this.m_separator.Margin = new System.Windows.Forms.Padding(0);
            this.m_separator.Name = "m_separator";
            this.m_separator.Size = new System.Drawing.Size(350, 1);
            this.m_separator.TabIndex = 10;
            // 
            // m_tooltip
            // 
            this.m_tooltip.AutoPopDelay = 20000;
            this.m_tooltip.InitialDelay = 500;
            this.m_tooltip.ReshowDelay = 100;
            // 
            // PreviewSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_layout);
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "PreviewSettings";
            this.Size = new System.Drawing.Size(350, 292);
            this.m_layout.ResumeLayout(false);
            this.m_layout.PerformLayout();
            this.m_ts.ResumeLayout(false);
            this.m_ts.PerformLayout();
            this.m_colorPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private TableLayoutPanel m_layout;
        private Label m_previewLabel;
        private Label m_layersLabel;
        private ComboBoxLight m_layersComboBox;
        private BrowserToolStrip m_ts;
        private ToolStripButton m_resetButton;
        private Label m_accuracyLabel;
        private SliderControl m_accuracySlider;
        private Label m_projectionLabel;
        private SliderControl m_projectionSlider;
        private CheckBox m_useOutputStyleCheckBox;
        private Label m_colorLabel;
        private CheckBox m_colorButton;
        private Label m_opacityLabel;
        private SliderControl m_opacitySlider;
        private Label m_displayStyleLabel;
        private SegmentedControl m_displayStyleSegmentedControl;
        private CheckBox m_showFilteredCheckBox;
        private ImageToggleButton m_moreSettingsButton;
        private Panel m_colorPanel;
        private Panel m_colorInfo;
        private Panel m_separator;
        private Label m_performanceLabel;
        private Label m_speedLabel;
        private ToolTip m_tooltip;
        private Label m_colorMode;
    }
}
