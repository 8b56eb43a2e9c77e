namespace calnera.objectstoreui.statistics
{
    partial class StatisticsPage
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatisticsPage));
            this.m_visualization = new Visualization();
            this.m_toolStripUpper = new BrowserControls.BrowserToolStrip();
            this.m_visualizationModeButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.m_modeDropDown = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_scatterPlotMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_timelineMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_columnChartMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_barChartMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_xSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.m_xLabel = new System.Windows.Forms.ToolStripLabel();
            this.m_xFeatureButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.m_xFeatureScale = new System.Windows.Forms.ToolStripDropDownButton();
            this.m_xScaleMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_saveAsImageButton = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripLower = new BrowserControls.BrowserToolStrip();
            this.m_selectionTool = new System.Windows.Forms.ToolStripButton();
            this.m_zoomTool = new System.Windows.Forms.ToolStripButton();
            this.m_zoomResetButton = new System.Windows.Forms.ToolStripButton();
            this.m_toolSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.m_yLabel = new System.Windows.Forms.ToolStripLabel();
            this.m_yFeatureButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.m_yFeatureScale = new System.Windows.Forms.ToolStripDropDownButton();
            this.m_yScaleMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.m_progressPanel = new StatisticsProgressPanel();
            this.plainColorToolStrip1 = new BrowserControls.PlainColorToolStrip();
            this.m_colorsLabel = new System.Windows.Forms.ToolStripLabel();
            this.m_toolStripUpper.SuspendLayout();
            this.m_modeDropDown.SuspendLayout();
            this.m_toolStripLower.SuspendLayout();
            this.plainColorToolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_visualization
            // 
            this.m_visualization.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_visualization.Location = new System.Drawing.Point(0, 76);
            this.m_visualization.MinimumSize = new System.Drawing.Size(180, 180);
            this.m_visualization.Name = "m_visualization";
            this.m_visualization.ShowComparison = false;
            this.m_visualization.ShowGroups = true;
            this.m_visualization.Size = new System.Drawing.Size(480, 268);
            this.m_visualization.TabIndex = 0;
            this.m_visualization.VisualizationType = Visualization.VisualizationMode.Scatterplot;
            // 
            // m_toolStripUpper
            // 
            this.m_toolStripUpper.BackColor = System.Drawing.SystemColors.Control;
            this.m_toolStripUpper.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_toolStripUpper.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_visualizationModeButton,
            this.m_xSeparator,
            this.m_xLabel,
            this.m_xFeatureButton,
            this.m_xFeatureScale,
            this.m_saveAsImageButton});
            this.m_toolStripUpper.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.m_toolStripUpper.Location = new System.Drawing.Point(0, 25);
            this.m_toolStripUpper.Name = "m_toolStripUpper";
            this.m_toolStripUpper.Padding = new System.Windows.Forms.Padding(1);
            this.m_toolStripUpper.Size = new System.Drawing.Size(480, 25);
            this.m_toolStripUpper.TabIndex = 1;
            this.m_toolStripUpper.Text = "browserToolStrip1";
            // 
            // m_visualizationModeButton
            // 
            this.m_visualizationModeButton.DropDown = this.m_modeDropDown;
            this.m_visualizationModeButton.Image = Resources.scatterplot_icon_16;
            this.m_visualizationModeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_visualizationModeButton.Margin = new System.Windows.Forms.Padding(0, 1, 2, 2);
            this.m_visualizationModeButton.Name = "m_visualizationModeButton";
            this.m_visualizationModeButton.Size = new System.Drawing.Size(67, 20);
            this.m_visualizationModeButton.Text = "Mode";
            // 
            // m_modeDropDown
            // 
            this.m_modeDropDown.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_scatterPlotMenuItem,
            this.m_timelineMenuItem,
            this.m_columnChartMenuItem,
            this.m_barChartMenuItem});
            this.m_modeDropDown.Name = "modeDropDown";
            this.m_modeDropDown.ShowCheckMargin = true;
            this.m_modeDropDown.Size = new System.Drawing.Size(172, 92);
            // 
            // m_scatterPlotMenuItem
            // 
            this.m_scatterPlotMenuItem.Checked = true;
            this.m_scatterPlotMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_scatterPlotMenuItem.Image = Resources.scatterplot_icon_16;
            this.m_scatterPlotMenuItem.Name = "m_scatterPlotMenuItem";
            this.m_scatterPlotMenuItem.Size = new System.Drawing.Size(171, 22);
            this.m_scatterPlotMenuItem.Text = "Scatter Plot";
            this.m_scatterPlotMenuItem.Click += new System.EventHandler(this.OnScatterPlotButtonClicked);
            // 
            // m_timelineMenuItem
            // 
            this.m_timelineMenuItem.Image = Resources.line_plot_icon_16;
            this.m_timelineMenuItem.Name = "m_timelineMenuItem";
            this.m_timelineMenuItem.Size = new System.Drawing.Size(171, 22);
            this.m_timelineMenuItem.Text = "Timeline Plot";
            this.m_timelineMenuItem.Click += new System.EventHandler(this.OnTimelinePlotClicked);
            // 
            // m_columnChartMenuItem
            // 
            this.m_columnChartMenuItem.Image = Resources.column_chart_icon_16;
            this.m_columnChartMenuItem.Name = "m_columnChartMenuItem";
            this.m_columnChartMenuItem.Size = new System.Drawing.Size(171, 22);
            this.m_columnChartMenuItem.Text = "Column Chart";
            this.m_columnChartMenuItem.Click += new System.EventHandler(this.OnColumnChartClicked);
            // 
            // m_barChartMenuItem
            // 
            this.m_barChartMenuItem.Image = Resources.bar_chart_icon_16;
            this.m_barChartMenuItem.Name = "m_barChartMenuItem";
            this.m_barChartMenuItem.Size = new System.Drawing.Size(171, 22);
            this.m_barChartMenuItem.Text = "Bar Chart";
            this.m_barChartMenuItem.Click += new System.EventHandler(this.OnBarChartClicked);
            // 
            // m_xSeparator
            // 
            this.m_xSeparator.Name = "m_xSeparator";
            this.m_xSeparator.Size = new System.Drawing.Size(6, 23);
            // 
            // m_xLabel
            // 
            this.m_xLabel.Margin = new System.Windows.Forms.Padding(5, 1, 0, 2);
            this.m_xLabel.Name = "m_xLabel";
            this.m_xLabel.Size = new System.Drawing.Size(17, 20);
            this.m_xLabel.Text = "X:";
            // 
            // m_xFeatureButton
            // 
            this.m_xFeatureButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.m_xFeatureButton.Image = ((System.Drawing.Image)(resources.GetObject("m_xFeatureButton.Image")));
            this.m_xFeatureButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_xFeatureButton.Name = "m_xFeatureButton";
            this.m_xFeatureButton.Size = new System.Drawing.Size(112, 20);
            this.m_xFeatureButton.Text = "Center of Mass: X";
            this.m_xFeatureButton.Click += new System.EventHandler(this.OnXFeatureButtonClicked);
            // 
            // m_xFeatureScale
            // 
            this.m_xFeatureScale.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.m_xFeatureScale.DropDown = this.m_xScaleMenuStrip;
            this.m_xFeatureScale.Image = ((System.Drawing.Image)(resources.GetObject("m_xFeatureScale.Image")));
            this.m_xFeatureScale.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_xFeatureScale.Name = "m_xFeatureScale";
            this.m_xFeatureScale.Size = new System.Drawing.Size(32, 20);
            this.m_xFeatureScale.Text = "px";
            // 
            // m_xScaleMenuStrip
            // 
            this.m_xScaleMenuStrip.Name = "m_xScaleMenuStrip";
            this.m_xScaleMenuStrip.ShowCheckMargin = true;
            this.m_xScaleMenuStrip.ShowImageMargin = false;
            this.m_xScaleMenuStrip.Size = new System.Drawing.Size(61, 4);
            // 
            // m_saveAsImageButton
            // 
            this.m_saveAsImageButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.m_saveAsImageButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_saveAsImageButton.Image = Resources.screenshot_icon_16;
            this.m_saveAsImageButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_saveAsImageButton.Name = "m_saveAsImageButton";
            this.m_saveAsImageButton.Size = new System.Drawing.Size(23, 20);
            this.m_saveAsImageButton.Text = "Copy image to clipboard";
            this.m_saveAsImageButton.Click += new System.EventHandler(this.m_saveAsImageButton_Click);
            // 
            // m_toolStripLower
            // 
            this.m_toolStripLower.BackColor = System.Drawing.SystemColors.Control;
            this.m_toolStripLower.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_toolStripLower.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_selectionTool,
            this.m_zoomTool,
            this.m_zoomResetButton,
            this.m_toolSeparator,
            this.m_yLabel,
            this.m_yFeatureButton,
            this.m_yFeatureScale});
            this.m_toolStripLower.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.m_toolStripLower.Location = new System.Drawing.Point(0, 50);
            this.m_toolStripLower.Name = "m_toolStripLower";
            this.m_toolStripLower.Padding = new System.Windows.Forms.Padding(1);
            this.m_toolStripLower.Size = new System.Drawing.Size(480, 25);
            this.m_toolStripLower.TabIndex = 5;
            this.m_toolStripLower.Text = "browserToolStrip1";
            // 
            // m_selectionTool
            // 
            this.m_selectionTool.Checked = true;
            this.m_selectionTool.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_selectionTool.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_selectionTool.Image = Resources.select_object_icon_16;
            this.m_selectionTool.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_selectionTool.Name = "m_selectionTool";
            this.m_selectionTool.Size = new System.Drawing.Size(23, 20);
            this.m_selectionTool.Text = "Selection Tool";
            this.m_selectionTool.Click += new System.EventHandler(this.OnToolClick);
            // 
            // m_zoomTool
            // 
            this.m_zoomTool.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_zoomTool.Image = Resources.zoom_16;
            this.m_zoomTool.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_zoomTool.Name = "m_zoomTool";
            this.m_zoomTool.Size = new System.Drawing.Size(23, 20);
            this.m_zoomTool.Text = "Zoom Tool";
            this.m_zoomTool.Click += new System.EventHandler(this.OnToolClick);
            // 
            // m_zoomResetButton
            // 
            this.m_zoomResetButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_zoomResetButton.Image = Resources.zoom_reset_16;
            this.m_zoomResetButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_zoomResetButton.Name = "m_zoomResetButton";
            this.m_zoomResetButton.Size = new System.Drawing.Size(23, 20);
            this.m_zoomResetButton.Text = "Reset Zoom";
            this.m_zoomResetButton.Click += new System.EventHandler(this.OnZoomResetButtonClicked);
            // 
            // m_toolSeparator
            // 
            this.m_toolSeparator.Name = "m_toolSeparator";
            this.m_toolSeparator.Size = new System.Drawing.Size(6, 23);
            // 
            // m_yLabel
            // 
            this.m_yLabel.Margin = new System.Windows.Forms.Padding(5, 1, 0, 2);
            this.m_yLabel.Name = "m_yLabel";
            this.m_yLabel.Size = new System.Drawing.Size(17, 20);
            this.m_yLabel.Text = "Y:";
            // 
            // m_yFeatureButton
            // 
            this.m_yFeatureButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.m_yFeatureButton.Image = ((System.Drawing.Image)(resources.GetObject("m_yFeatureButton.Image")));
            this.m_yFeatureButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_yFeatureButton.Name = "m_yFeatureButton";
            this.m_yFeatureButton.Size = new System.Drawing.Size(112, 20);
            this.m_yFeatureButton.Text = "Center of Mass: Y";
            this.m_yFeatureButton.Click += new System.EventHandler(this.OnYFeatureButtonClicked);
            // 
            // m_yFeatureScale
            // 
            this.m_yFeatureScale.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.m_yFeatureScale.DropDown = this.m_yScaleMenuStrip;
            this.m_yFeatureScale.Image = ((System.Drawing.Image)(resources.GetObject("m_yFeatureScale.Image")));
            this.m_yFeatureScale.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_yFeatureScale.Name = "m_yFeatureScale";
            this.m_yFeatureScale.Size = new System.Drawing.Size(32, 20);
            this.m_yFeatureScale.Text = "px";
            // 
            // m_yScaleMenuStrip
            // 
            this.m_yScaleMenuStrip.Name = "m_xScaleMenuStrip";
            this.m_yScaleMenuStrip.ShowCheckMargin = true;
            this.m_yScaleMenuStrip.ShowImageMargin = false;
            this.m_yScaleMenuStrip.Size = new System.Drawing.Size(61, 4);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 75);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(480, 1);
            this.panel2.TabIndex = 3;
            // 
            // m_progressPanel
            // 
            this.m_progressPanel.AutoSize = true;
            this.m_progressPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_progressPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_progressPanel.IsProgressBarVisible = true;
            this.m_progressPanel.Location = new System.Drawing.Point(0, 344);
            this.m_progressPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_progressPanel.MinimumSize = new System.Drawing.Size(100, 0);
            this.m_progressPanel.Name = "m_progressPanel";
            this.m_progressPanel.ProgressBarValue = 0;
            this.m_progressPanel.Size = new System.Drawing.Size(480, 17);
            this.m_progressPanel.StatisticsInformationText = "X: 0";
            this.m_progressPanel.TabIndex = 4;
            // 
            // plainColorToolStrip1
            // 
            this.plainColorToolStrip1.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.plainColorToolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.plainColorToolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_colorsLabel});
            this.plainColorToolStrip1.Location = new System.Drawing.Point(0, 0);
            this.plainColorToolStrip1.Name = "plainColorToolStrip1";
            this.plainColorToolStrip1.Padding = new System.Windows.Forms.Padding(3, 0, 1, 0);
            this.plainColorToolStrip1.Size = new System.Drawing.Size(480, 25);
            this.plainColorToolStrip1.TabIndex = 6;
            this.plainColorToolStrip1.Text = "plainColorToolStrip1";
            // 
            // m_colorsLabel
            // 
            this.m_colorsLabel.BackColor = System.Drawing.SystemColors.Control;
            this.m_colorsLabel.Name = "m_colorsLabel";
            this.m_colorsLabel.Size = new System.Drawing.Size(41, 22);
            this.m_colorsLabel.Text = "Charts";
            // 
            // StatisticsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_visualization);
            this.Controls.Add(this.m_progressPanel);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.m_toolStripLower);
            this.Controls.Add(this.m_toolStripUpper);
            this.Controls.Add(this.plainColorToolStrip1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.MinimumSize = new System.Drawing.Size(100, 100);
            this.Name = "StatisticsPage";
            this.Size = new System.Drawing.Size(480, 361);
            this.m_toolStripUpper.ResumeLayout(false);
            this.m_toolStripUpper.PerformLayout();
            this.m_modeDropDown.ResumeLayout(false);
            this.m_toolStripLower.ResumeLayout(false);
            this.m_toolStripLower.PerformLayout();
            this.plainColorToolStrip1.ResumeLayout(false);
            this.plainColorToolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Visualization m_visualization;
        private BrowserControls.BrowserToolStrip m_toolStripUpper;
        private System.Windows.Forms.ToolStripLabel m_xLabel;
        private System.Windows.Forms.ToolStripDropDownButton m_xFeatureButton;
        private System.Windows.Forms.ToolStripDropDownButton m_xFeatureScale;
        private System.Windows.Forms.ToolStripLabel m_yLabel;
        private System.Windows.Forms.ToolStripDropDownButton m_yFeatureButton;
        private System.Windows.Forms.ToolStripDropDownButton m_yFeatureScale;
        private System.Windows.Forms.ToolStripDropDownButton m_visualizationModeButton;
        private System.Windows.Forms.ToolStripSeparator m_xSeparator;
        private System.Windows.Forms.ContextMenuStrip m_modeDropDown;
        private System.Windows.Forms.ToolStripMenuItem m_scatterPlotMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_timelineMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_columnChartMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_barChartMenuItem;
        private System.Windows.Forms.ToolStripSeparator m_toolSeparator;
        private System.Windows.Forms.ToolStripButton m_zoomResetButton;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ToolStripButton m_selectionTool;
        private System.Windows.Forms.ToolStripButton m_zoomTool;
        private StatisticsProgressPanel m_progressPanel;
        private BrowserControls.BrowserToolStrip m_toolStripLower;
        private System.Windows.Forms.ToolStripButton m_saveAsImageButton;
        private System.Windows.Forms.ContextMenuStrip m_xScaleMenuStrip;
        private System.Windows.Forms.ContextMenuStrip m_yScaleMenuStrip;
        private BrowserControls.PlainColorToolStrip plainColorToolStrip1;
        private System.Windows.Forms.ToolStripLabel m_colorsLabel;
    }
}
