/*
 * Builds the profiler window's layout: a top toolbar row, a measure toolbar row, a separator, and
 * a content panel where the chart and a "no selection" label both fill the same space.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace calnera.IntensityProfiler
{
    partial class IntensityProfilerWindow
    {
        private static int m_MaxSamples = 16383;
        private static int m_MaxSampleRateEntries = 10;

        #region private members

        /// <summary>
        /// Controls are added to the form bottom-first because WinForms docks the last-added
        /// control first, so the top panel stays above the measure panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.m_channelSelector = new BrowserControls.MultiIconControl();
            this.m_zoomOutButton = new System.Windows.Forms.ToolStripButton();
            this.m_cursorToolButton = new System.Windows.Forms.ToolStripButton();
            this.m_measureToolButton = new System.Windows.Forms.ToolStripButton();
            this.m_showLegend = new System.Windows.Forms.ToolStripButton();
            this.m_showColoringWindow = new System.Windows.Forms.ToolStripButton();
            this.m_excelExport = new System.Windows.Forms.ToolStripButton();
            this.m_sampleRateLabel = new System.Windows.Forms.Label();
            this.m_sampleComboBox = new System.Windows.Forms.ComboBox();
            this.channelLabel = new System.Windows.Forms.Label();
            this.m_pinWindowButton = new BrowserControls.ToolStripPinButton();
            this.m_screenshotButton = new System.Windows.Forms.ToolStripButton();
            this.m_profileChart = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.m_noSelectionLabel = new System.Windows.Forms.Label();
            this.m_measurePanel = new System.Windows.Forms.TableLayoutPanel();
            this.measureToolStrip = new BrowserControls.BrowserToolStrip();
            this.m_intensityDistanceToolButton = new System.Windows.Forms.ToolStripButton();
            this.m_intensityToolButton = new System.Windows.Forms.ToolStripButton();
            this.m_distanceToolButton = new System.Windows.Forms.ToolStripButton();
            this.m_addButton = new System.Windows.Forms.ToolStripButton();
            this.m_deleteButton = new System.Windows.Forms.ToolStripButton();

            this.m_mousePositionToolTip = new ToolTip(this.components);

            Panel separatorPanel = new Panel()
            {
                Name = "separator",
                BorderStyle = BorderStyle.FixedSingle,
                Dock = DockStyle.Top,
                Location = new Point(0,50),
                Margin = new Padding(0),
                Size = new Size(784, 1),
                TabIndex = 4
            };

            TableLayoutPanel topPanel =  new TableLayoutPanel
            {
                Name = "topPanel",
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 7,
                Dock = DockStyle.Top,
                Location = new Point(0,0),
                Margin = new Padding(0),
                RowCount = 1,
                Size = new Size(784, 25),
                TabIndex = 0
            };
            topPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_profileChart)).BeginInit();
            this.m_measurePanel.SuspendLayout();
            this.measureToolStrip.SuspendLayout();
            this.SuspendLayout();
            topPanel.ColumnStyles.Add(new ColumnStyle());
            topPanel.ColumnStyles.Add(new ColumnStyle());
            topPanel.ColumnStyles.Add(new ColumnStyle());
            topPanel.ColumnStyles.Add(new ColumnStyle());
            topPanel.ColumnStyles.Add(new ColumnStyle());
            topPanel.ColumnStyles.Add(new ColumnStyle());
            topPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            topPanel.RowStyles.Add(new RowStyle());

            this.m_channelSelector.Anchor = AnchorStyles.Left;
            this.m_channelSelector.Margin = new Padding(0);
            this.m_channelSelector.Location = new Point( 55,0);
            this.m_channelSelector.Size = new Size( 121,24);
            this.m_channelSelector.Name = "m_channelSelector";
            this.m_channelSelector.TabIndex = 1;

            //
            // Window Pinning
            //
            this.m_pinWindowButton.Alignment = ToolStripItemAlignment.Right;
            this.m_pinWindowButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_pinWindowButton.Overflow = ToolStripItemOverflow.Never;
            this.m_pinWindowButton.Size = new System.Drawing.Size(23, 22);
            this.m_pinWindowButton.Name = "m_pinWindowButton";
            this.m_pinWindowButton.Text = "Float on top";
            this.m_pinWindowButton.Click += new System.EventHandler(this.OnPinButtonClicked);

            //
            // Screenshot
            //
            this.m_screenshotButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_screenshotButton.Size = new System.Drawing.Size(23, 22);
            this.m_screenshotButton.Image = Resources.screenshot_icon_16;
            this.m_screenshotButton.Name = "m_screenshotButton";
            this.m_screenshotButton.Text = Resources.IntesnityProfiler_ScreenShotButtonToolTip;
            this.m_screenshotButton.Click += new System.EventHandler(this.OnScreenshotButtonClicked);

            //
            // Zoom to fit
            //
            this.m_zoomOutButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_zoomOutButton.Size = new System.Drawing.Size(23, 22);
            this.m_zoomOutButton.Image = Resources.zoom_fit_icon_16;
            this.m_zoomOutButton.Name = "m_zoomOutButton";
            this.m_zoomOutButton.Text = "Zoom to fit";
            this.m_zoomOutButton.Click += new System.EventHandler(this.OnZoomOutButtonClicked);

            //
            // Cursor tool
            //
            this.m_cursorToolButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_cursorToolButton.Size = new System.Drawing.Size(23, 22);
            this.m_cursorToolButton.Image = Resources.pointer;
            this.m_cursorToolButton.Name = "m_cursorToolButton";
            this.m_cursorToolButton.Text = "Point and Zoom";
            this.m_cursorToolButton.Click += new System.EventHandler(this.OnCursorToolClicked);

            //
            // Measure tool
            //
            this.m_measureToolButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_measureToolButton.Size = new System.Drawing.Size(23, 22);
            this.m_measureToolButton.Image = Resources.measure_tool_icon_16;
            this.m_measureToolButton.Name = "m_measureToolButton";
            this.m_measureToolButton.Text = "Measure";
            this.m_measureToolButton.Click += new System.EventHandler(this.OnMeasureToolClicked);

            //
            // Show legend
            //
            this.m_showLegend.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_showLegend.Size = new System.Drawing.Size(23, 22);
            this.m_showLegend.Image = Resources.bullets;
            this.m_showLegend.Name = "m_showLegend";
            this.m_showLegend.Text = "Show Legend";
            this.m_showLegend.Click += new System.EventHandler(this.OnShowLegendButtonClicked);

            //
            // Change coloring
            //
            this.m_showColoringWindow.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_showColoringWindow.Size = new System.Drawing.Size(23, 22);
            this.m_showColoringWindow.Image = Resources.color_wheel_16;
            this.m_showColoringWindow.Name = "m_showColoring";
            this.m_showColoringWindow.Text = "Change Coloring Scheme";
            this.m_showColoringWindow.Click += new System.EventHandler(this.OnChangeColoringClicked);

            //
            // Excel export
            //
            this.m_excelExport.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_excelExport.Size = new System.Drawing.Size(23, 22);
            this.m_excelExport.Image = Resources.OfficeExcel2013Logo_16x;
            this.m_excelExport.Name = "m_excelExport";
            this.m_excelExport.Text = "Export data";
            this.m_excelExport.Click += new System.EventHandler(this.ExcelExport);

            //
            // Horizontal resolution selection
            //
            this.m_sampleRateLabel.Anchor = AnchorStyles.Left;
            this.m_sampleRateLabel.AutoSize = true;
            this.m_sampleRateLabel.Location = new System.Drawing.Point(328, 6);
            this.m_sampleRateLabel.Name = "m_sampleRateLabel";
            this.m_sampleRateLabel.Size = new System.Drawing.Size(63, 13);
            this.m_sampleRateLabel.TabIndex = 3;
            this.m_sampleRateLabel.Text = "Sampling rate:";

            this.m_sampleComboBox.DropDownHeight = 160;
            this.m_sampleComboBox.FormattingEnabled = true;
            this.m_sampleComboBox.IntegralHeight = false;
            this.m_sampleComboBox.ItemHeight = 13;
            this.m_sampleComboBox.Anchor = AnchorStyles.Left;
            this.m_sampleComboBox.Location = new System.Drawing.Point(394, 2);
            this.m_sampleComboBox.MinimumSize = new System.Drawing.Size(20, 0);
            this.m_sampleComboBox.MaximumSize = new System.Drawing.Size(200, 0);
            this.m_sampleComboBox.Margin = new Padding(0);
            this.m_sampleComboBox.Name = "m_sampleComboBox";
            this.m_sampleComboBox.Size = new System.Drawing.Size(84, 21);
            this.m_sampleComboBox.TabIndex = 4;
            this.m_sampleComboBox.SelectedIndexChanged += new System.EventHandler(this.OnSampleComboBoxValueChanged);
            this.m_sampleComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnSampleComboBoxValueAdded);
            this.m_sampleComboBox.LostFocus += new System.EventHandler(this.OnSampleComboBoxFocusLost);

            //
            // Channel selection panel
            //
            this.channelLabel.Anchor = AnchorStyles.Left;
            this.channelLabel.AutoSize = true;
            this.channelLabel.Location = new System.Drawing.Point(3, 6);
            this.channelLabel.Name = "channelLabel";
            this.channelLabel.Size = new System.Drawing.Size(49, 13);
            this.channelLabel.TabIndex = 0;
            this.channelLabel.Text = "Channel:";

            //
            // Main tools toolbar
            //
            var mainToolStrip = new BrowserControls.BrowserToolStrip();
            mainToolStrip.SuspendLayout();
            mainToolStrip.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            mainToolStrip.BackColor = System.Drawing.SystemColors.Control;
            mainToolStrip.Dock = DockStyle.None;
            mainToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            mainToolStrip.Items.AddRange(new ToolStripItem[] { this.m_zoomOutButton,
                                                              this.m_cursorToolButton,
                                                              this.m_measureToolButton,
                                                              this.m_showLegend,
                                                              this.m_showColoringWindow,
                                                              this.m_excelExport });
            mainToolStrip.Location = new Point(176, 0);
            mainToolStrip.Name = "mainToolStrip";
            mainToolStrip.Size = new Size(149, 25);
            mainToolStrip.TabIndex = 6;

            //
            // Right toolbar (window pinning & share)
            //
            var rightToolStrip = new BrowserControls.BrowserToolStrip();
            rightToolStrip.SuspendLayout();
            rightToolStrip.AccessibleName = "";
            rightToolStrip.Anchor = AnchorStyles.Right;
            rightToolStrip.BackColor = System.Drawing.SystemColors.Control;
            rightToolStrip.Dock = DockStyle.None;
            rightToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            rightToolStrip.Items.AddRange(new ToolStripItem[] { this.m_pinWindowButton,
                                                             this.m_screenshotButton});
            rightToolStrip.Location = new Point(734, 0);
            rightToolStrip.Name = "rightToolStrip";
            rightToolStrip.Padding = new Padding(1,0,1,0);
            rightToolStrip.Size = new System.Drawing.Size(50, 25);
            rightToolStrip.TabIndex = 5;

            //
            // top panel control
            //
            topPanel.Controls.Add(this.channelLabel, 0, 0);
            topPanel.Controls.Add(this.m_channelSelector, 1, 0);
            topPanel.Controls.Add(mainToolStrip, 2, 0);
            topPanel.Controls.Add(this.m_sampleRateLabel, 3, 0);
            topPanel.Controls.Add(this.m_sampleComboBox, 4, 0);
            topPanel.Controls.Add(rightToolStrip, 6, 0);

            //
            // Intensity profile chart
            //
            this.m_profileChart.Dock = DockStyle.Fill;
            this.m_profileChart.Location = new Point(0, 0);
            this.m_profileChart.Margin = new Padding(0);
            this.m_profileChart.Name = "m_profileChart";
            this.m_profileChart.Size = new System.Drawing.Size(784, 410);
            this.m_profileChart.TabIndex = 0;
            this.m_profileChart.Text = "Profile";
            this.m_profileChart.AxisViewChanged += new EventHandler<ViewEventArgs>(this.OnAxisViewChanging);
            this.m_profileChart.PostPaint += new EventHandler<ChartPaintEventArgs>(this.ProfileChartPostPaint);
            this.m_profileChart.PrePaint += new EventHandler<ChartPaintEventArgs>(this.OnProfilerPaint);
            this.m_profileChart.Click += OnForceFocusChange;
            this.m_profileChart.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnProfilerMouseDown);
            this.m_profileChart.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnProfilerMouseUp);
            this.m_profileChart.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.OnProfilerMouseWheel);
            this.m_profileChart.Resize += OnResize;

            //
            // No selection label
            //
            this.m_noSelectionLabel.Location = new Point(0, 0);
            this.m_noSelectionLabel.Dock = DockStyle.Fill;
            this.m_noSelectionLabel.Name = "m_noSelectionLabel";
            this.m_noSelectionLabel.Size = new System.Drawing.Size(784, 410);
            this.m_noSelectionLabel.TabIndex = 0;
            this.m_noSelectionLabel.Text = "No 3D Polyline object selected.";
            this.m_noSelectionLabel.TextAlign = ContentAlignment.MiddleCenter;


            Panel contentPanel = new Panel()
            {
                BackColor = System.Drawing.SystemColors.Window,
                Dock = DockStyle.Fill,
                Location = new Point(0, 51),
                Name = "contentPanel",
                Size = new Size(784, 410),
                TabIndex = 0,
            };
            contentPanel.SuspendLayout();
            contentPanel.Controls.Add(this.m_profileChart);
            contentPanel.Controls.Add(this.m_noSelectionLabel);
            contentPanel.Click += OnForceFocusChange;

            this.m_measurePanel.AutoSize = true;
            this.m_measurePanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_measurePanel.ColumnCount = 1;
            this.m_measurePanel.ColumnStyles.Add(new ColumnStyle());
            this.m_measurePanel.ColumnStyles.Add(new ColumnStyle());
            this.m_measurePanel.ColumnStyles.Add(new ColumnStyle());
            this.m_measurePanel.ColumnStyles.Add(new ColumnStyle());
            this.m_measurePanel.ColumnStyles.Add(new ColumnStyle());
            this.m_measurePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            this.m_measurePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20));
            this.m_measurePanel.Controls.Add(this.measureToolStrip, 2, 0);
            this.m_measurePanel.Dock = DockStyle.Top;
            this.m_measurePanel.Location = new Point(0, 25);
            this.m_measurePanel.Margin = new Padding(0);
            this.m_measurePanel.Name = "m_measurePanel";
            this.m_measurePanel.RowCount = 1;
            this.m_measurePanel.RowStyles.Add(new RowStyle());
            this.m_measurePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 25));
            this.m_measurePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 25));
            this.m_measurePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 25));
            this.m_measurePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 25));
            this.m_measurePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 25));
            this.m_measurePanel.Size = new Size(784, 25);
            this.m_measurePanel.TabIndex = 5;

            //
            //
            // measureToolStrip
            //
            this.measureToolStrip.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.measureToolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.measureToolStrip.Dock = DockStyle.None;
            this.measureToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            this.measureToolStrip.Items.AddRange(new ToolStripItem[] { this.m_intensityDistanceToolButton,
                                                                         this.m_intensityToolButton,
                                                                         this.m_distanceToolButton,
                                                                         this.m_addButton,
                                                                         this.m_deleteButton});
            this.measureToolStrip.Location = new Point(0, 0);
            this.measureToolStrip.Name = "measureToolStrip";
            this.measureToolStrip.Size = new Size(784, 25);
            this.measureToolStrip.TabIndex = 6;

            //
            // m_intensityDistanceToolButton
            //
            this.m_intensityDistanceToolButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_intensityDistanceToolButton.Size = new System.Drawing.Size(23, 22);
            this.m_intensityDistanceToolButton.Image = Resources.measure_both_icon_16;
            this.m_intensityDistanceToolButton.Name = "m_intensityDistanceToolButton";
            this.m_intensityDistanceToolButton.Text = Resources.IntensityProfiler_IntensityDistanceButtonToolTip;
            this.m_intensityDistanceToolButton.Click += new System.EventHandler(this.OnIntensityDistanceToolButtonClicked);

            this.m_intensityToolButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_intensityToolButton.Size = new System.Drawing.Size(23, 22);
            this.m_intensityToolButton.Image = Resources.measure_vert_icon_16;
            this.m_intensityToolButton.Name = "m_intensityToolButton";
            this.m_intensityToolButton.Text = Resources.IntensityProfiler_IntensityToolButtonToolTip;
            this.m_intensityToolButton.Click += new System.EventHandler(this.OnIntensityToolButtonClicked);

            this.m_distanceToolButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_distanceToolButton.Size = new System.Drawing.Size(23, 22);
            this.m_distanceToolButton.Image = Resources.measure_hor_icon_16;
            this.m_distanceToolButton.Name = "m_distanceToolButton";
            this.m_distanceToolButton.Text = Resources.IntensityProfiler_DistanceToolButtonToolTip;
            this.m_distanceToolButton.Click += new System.EventHandler(this.OnDistanceToolButtonClicked);

            //
            // m_addButton
            //
            this.m_addButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_addButton.Size = new System.Drawing.Size(23, 22);
            this.m_addButton.Enabled = false;
            this.m_addButton.Image = Resources.Add;
            this.m_addButton.Name = "m_addButton";
            this.m_addButton.Text = Resources.IntensityProfiler_AddButtonToolTip;
            this.m_addButton.Click += new System.EventHandler(this.OnAddButtonClicked);

            //
            // m_deleteButton
            //
            this.m_deleteButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_deleteButton.Size = new System.Drawing.Size(23, 22);
            this.m_deleteButton.Enabled = false;
            this.m_deleteButton.Image = Resources.delete_icon_16;
            this.m_deleteButton.Name = "m_deleteButton";
            this.m_deleteButton.Text = Resources.IntensityProfiler_DeleteButtonToolTip;
            this.m_deleteButton.Click += new System.EventHandler(this.OnDeleteButtonClicked);

            //
            // m_mousePositionToolTip
            //
            this.m_mousePositionToolTip.Active = false;

            //
            // IntensityProfilerWindow
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 461);
            this.Controls.Add(contentPanel);
            this.Controls.Add(separatorPanel);
            this.Controls.Add(m_measurePanel);
            this.Controls.Add(topPanel);

            this.MinimumSize = new System.Drawing.Size(600, 400);
            this.Name = "IntensityProfilerWindow";
            this.ShowIcon = true;
            this.Text = "Intensity Profiler";
            
            topPanel.ResumeLayout(false);
            topPanel.PerformLayout();
            mainToolStrip.ResumeLayout(false);
            mainToolStrip.PerformLayout();
            rightToolStrip.ResumeLayout(false);
            rightToolStrip.PerformLayout();
            contentPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_profileChart)).EndInit();
            this.m_measurePanel.ResumeLayout(false);
            this.m_measurePanel.PerformLayout();
            this.measureToolStrip.ResumeLayout(false);
            this.measureToolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }

    internal class MeasurementInstance {
        public double Rect1X { get; set; }
        public double Rect1Y { get; set; }
        public double Rect2X { get; set; }
        public double Rect2Y { get; set; }
        public double LabelX { get; set; }
        public double LabelY { get; set; }
        public bool Label { get; set; }
        public bool Rect1 { get; set; }
        public bool Rect2 { get; set; }
        public bool IntensityMeasure { get; set; }
        public bool DistanceMeasure { get; set; }
    }
}
