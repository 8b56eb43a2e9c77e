namespace calnera.objectstoreui.dialog
{
    partial class ObjectStoreDialog : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private BrowserControls.BrowserToolStrip m_masterToolstrip;
        private ObjectGridView m_topGridView;
        private System.Windows.Forms.Label m_masterStatusbar;
        private System.Windows.Forms.Timer m_updateTimer;
        private ObjectGridView m_bottomGridView;
        private System.Windows.Forms.Label m_detailsStatusbar;
        private FilterSettings m_topTags;
        private FilterSettings m_bottomTags;
        private System.Windows.Forms.Panel m_topContent;
        private System.Windows.Forms.Panel m_bottomContent;
        private BrowserControls.BrowserToolStrip m_detailsToolstrip;
        private BrowserControls.SegmentedControl.SegmentedControl m_storageType;
        private BrowserControls.SegmentedControl.SegmentedControl m_viewMode;
        private BrowserControls.BrowserToolStrip m_pinToolStrip;
        private System.Windows.Forms.TableLayoutPanel m_rightPanel;
        private ContentPanel m_contentPanel;
        private ToggleSegmentedControl m_showStatistics;
        private ToggleSegmentedControl m_showTags;
        private System.Windows.Forms.Button m_showObjectColorSettings;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;

        #region ~ cleanup ~

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region ~ designer ~

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();

            var headerPanel = new System.Windows.Forms.TableLayoutPanel();

            var masterDetailPanel = new System.Windows.Forms.Panel();

            var bottomTagsPanel = new System.Windows.Forms.Panel();

            m_showObjectColorSettings = new System.Windows.Forms.Button();

            var toolStripButton1 = new System.Windows.Forms.ToolStripButton();

            var viewModeSegment1 = new BrowserControls.SegmentedControl.Segment();
            var viewModeSegment2 = new BrowserControls.SegmentedControl.Segment();
            var viewModeSegment3 = new BrowserControls.SegmentedControl.Segment();

            var sourceSegment1 = new BrowserControls.SegmentedControl.Segment();
            var sourceSegment2 = new BrowserControls.SegmentedControl.Segment();
            m_bottomTags = new FilterSettings();
            m_storageType = new BrowserControls.SegmentedControl.SegmentedControl();
            m_viewMode = new BrowserControls.SegmentedControl.SegmentedControl();
            m_pinToolStrip = new BrowserControls.BrowserToolStrip();
            panel1 = new System.Windows.Forms.Panel();
            m_showTags = new ToggleSegmentedControl();
            m_showStatistics = new ToggleSegmentedControl();
            panel2 = new System.Windows.Forms.Panel();
            headerPanel.SuspendLayout();
            m_pinToolStrip.SuspendLayout();
            masterDetailPanel.SuspendLayout();
            m_topTags = new FilterSettings();
            m_updateTimer = new System.Windows.Forms.Timer(components);
            m_contentPanel = new ContentPanel();
            m_bottomContent = new System.Windows.Forms.Panel();
            m_bottomGridView = new ObjectGridView();
            m_detailsToolstrip = new BrowserControls.BrowserToolStrip();
            m_detailsStatusbar = new System.Windows.Forms.Label();
            m_rightPanel = new System.Windows.Forms.TableLayoutPanel();
            m_topContent = new System.Windows.Forms.Panel();
            m_topGridView = new ObjectGridView();
            m_masterToolstrip = new BrowserControls.BrowserToolStrip();
            m_masterStatusbar = new System.Windows.Forms.Label();
            bottomTagsPanel.SuspendLayout();
            m_contentPanel.SuspendLayout();
            m_bottomContent.SuspendLayout();
            m_topContent.SuspendLayout();
            SuspendLayout();

            // ~ Filtersettings 2 ~

            bottomTagsPanel.BackColor = System.Drawing.SystemColors.Control;
            bottomTagsPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            bottomTagsPanel.Controls.Add(this.m_bottomTags);
            bottomTagsPanel.Cursor = System.Windows.Forms.Cursors.Default;
            bottomTagsPanel.Location = new System.Drawing.Point(0, 298);
            bottomTagsPanel.Name = "bottomTagsPanel";
            bottomTagsPanel.Size = new System.Drawing.Size(263, 253);
            bottomTagsPanel.TabIndex = 5;

            m_bottomTags.Dock = System.Windows.Forms.DockStyle.Fill;
            m_bottomTags.Location = new System.Drawing.Point(0, 0);
            m_bottomTags.Model = null;
            m_bottomTags.Name = "m_bottomTags";
            m_bottomTags.Size = new System.Drawing.Size(261, 251);
            m_bottomTags.TabIndex = 0;
            m_bottomTags.ViewerContext = null;

            // ~ Header panel ~

            headerPanel.AutoSize = true;
            #region

            headerPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            headerPanel.BackColor = System.Drawing.SystemColors.Control;
            headerPanel.ColumnCount = 8;
            headerPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle()); // storage type
            headerPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20f)); // spacer
            headerPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle()); // show tags
            headerPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F)); // view mode
            headerPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle()); // statistics
            headerPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20f)); // spacer
            headerPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle()); // object color button
            headerPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle()); // pin
            headerPanel.Controls.Add(m_storageType, 0, 0);
            headerPanel.Controls.Add(panel1, 1, 0);
            headerPanel.Controls.Add(m_showTags, 2, 0);
            headerPanel.Controls.Add(m_viewMode, 3, 0);
            headerPanel.Controls.Add(m_showStatistics, 4, 0);
            headerPanel.Controls.Add(panel2, 5, 0);
            headerPanel.Controls.Add(m_showObjectColorSettings, 6, 0);
            headerPanel.Controls.Add(m_pinToolStrip, 7, 0);
            headerPanel.Cursor = System.Windows.Forms.Cursors.Default;
            headerPanel.Location = new System.Drawing.Point(0, 0);
            headerPanel.Name = "headerPanel";

            headerPanel.RowCount = 2;
            headerPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 36F));
            headerPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 0F));
            headerPanel.Size = new System.Drawing.Size(1052, 36);
            headerPanel.TabIndex = 6;

            #endregion

            #region ~ Widget ObjectColorSettingsButton ~

            m_showObjectColorSettings.AutoSize = true;
            m_showObjectColorSettings.Anchor = System.Windows.Forms.AnchorStyles.None;
            m_showObjectColorSettings.Location = new System.Drawing.Point(768, 6);
            m_showObjectColorSettings.Name = "m_showObjectColorSettings";
            m_showObjectColorSettings.Text = "Set Object Style...";
            m_showObjectColorSettings.Size = new System.Drawing.Size(65, 24);
            m_showObjectColorSettings.TabIndex = 7;
            m_showObjectColorSettings.Click += OnShowObjectColorSettings_Click;

            #endregion

            #region ~ Widget storagetype ~

            m_storageType.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left);
            m_storageType.BorderStyle = BrowserControls.SegmentedControl.SegmentBorderStyle.None;
            m_storageType.ImageMargins = new System.Windows.Forms.Padding(0, 4, 0, 4);
            m_storageType.Location = new System.Drawing.Point(10, 6);
            m_storageType.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            m_storageType.Name = "m_storageType";
            sourceSegment1.Label = "Document";
            sourceSegment1.Width = 70;
            sourceSegment2.Label = "Analysis";
            sourceSegment2.Width = 70;
            m_storageType.Segments.Add(sourceSegment1);
            m_storageType.Segments.Add(sourceSegment2);
            m_storageType.SelectedIndex = 0;
            m_storageType.Size = new System.Drawing.Size(140, 24);
            m_storageType.TabIndex = 0;
            m_storageType.Text = "segmentedControl1";
            m_storageType.SelectionChanged += m_source_SelectionChanged;

            #endregion

            #region ~ Widget viewmode ~

            m_viewMode.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.None);
            m_viewMode.BorderSpacing = 6;
            m_viewMode.BorderStyle = BrowserControls.SegmentedControl.SegmentBorderStyle.None;
            m_viewMode.ImageMargins = new System.Windows.Forms.Padding(4);
            m_viewMode.Location = new System.Drawing.Point(374, 6);
            m_viewMode.Name = "m_viewMode";
            viewModeSegment1.Image = Resources.FlatList_16x;
            viewModeSegment1.Label = "Single";
            viewModeSegment1.Width = 70;
            viewModeSegment2.Image = Resources.MasterDetails_16x;
            viewModeSegment2.Label = "Master-Detail";
            viewModeSegment2.Width = 100;
            viewModeSegment3.Image = Resources.SplitScreenHorizontal_16x;
            viewModeSegment3.Label = "Split";
            viewModeSegment3.Width = 60;
            m_viewMode.Segments.Add(viewModeSegment1);
            m_viewMode.Segments.Add(viewModeSegment2);
            m_viewMode.Segments.Add(viewModeSegment3);
            m_viewMode.SelectedIndex = 0;
            m_viewMode.Size = new System.Drawing.Size(282, 24);
            m_viewMode.TabIndex = 0;
            m_viewMode.SelectionChanged += m_viewMode_SelectionChanged;

            #endregion

            #region ~ Widget pintoolstrip ~

            m_pinToolStrip.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            m_pinToolStrip.BackColor = System.Drawing.SystemColors.Control;
            m_pinToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            m_pinToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            m_pinToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripButton1});
            m_pinToolStrip.Location = new System.Drawing.Point(1025, 0);
            m_pinToolStrip.Name = "m_pinToolStrip";
            m_pinToolStrip.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            m_pinToolStrip.Size = new System.Drawing.Size(27, 25);
            m_pinToolStrip.TabIndex = 2;
            m_pinToolStrip.Text = "browserToolStrip1";
            toolStripButton1.Name = "placeholder";
            toolStripButton1.Size = new System.Drawing.Size(23, 22);

            #endregion

            #region ~ Panel Spacer 1

            panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            panel1.BackColor = System.Drawing.SystemColors.ControlDark;
            panel1.Location = new System.Drawing.Point(162, 0);
            panel1.Margin = new System.Windows.Forms.Padding(0);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(1, 36);
            panel1.TabIndex = 8;

            #endregion

            #region ~ Show / hide tags ~

            m_showTags.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Right));
            m_showTags.BorderSpacing = 6;
            m_showTags.BorderStyle = BrowserControls.SegmentedControl.SegmentBorderStyle.None;
            m_showTags.ImageMargins = new System.Windows.Forms.Padding(4);
            m_showTags.Location = new System.Drawing.Point(203, 6);
            m_showTags.Margin = new System.Windows.Forms.Padding(30, 3, 3, 3);
            m_showTags.Name = "m_showTags";
            var segment3 = new BrowserControls.SegmentedControl.Segment();
            segment3.Label = "Filter";
            segment3.Width = 60;
            m_showTags.Segments.Add(segment3);
            m_showTags.SelectedIndex = 0;
            m_showTags.Size = new System.Drawing.Size(60, 24);
            m_showTags.TabIndex = 6;
            m_showTags.SelectionChanged += m_showTags_SelectionChanged;

            #endregion

            #region ~ Show / hide statistics ~

            m_showStatistics.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.None));
            m_showStatistics.BorderSpacing = 6;
            m_showStatistics.BorderStyle = BrowserControls.SegmentedControl.SegmentBorderStyle.None;
            m_showStatistics.ImageMargins = new System.Windows.Forms.Padding(4);
            m_showStatistics.Location = new System.Drawing.Point(910, 6);
            m_showStatistics.Margin = new System.Windows.Forms.Padding(3, 3, 30, 3);
            m_showStatistics.Name = "m_showStatistics";
            var segment4 = new BrowserControls.SegmentedControl.Segment();
            segment4.Label = "Charts";
            segment4.Width = 65;
            m_showStatistics.Segments.Add(segment4);
            m_showStatistics.SelectedIndex = -1;
            m_showStatistics.Size = new System.Drawing.Size(65, 24);
            m_showStatistics.TabIndex = 6;
            m_showStatistics.SelectionChanged += m_showStatistics_SelectionChanged;
            #endregion

            #region ~ Panel Spacer 2

            panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            panel2.BackColor = System.Drawing.SystemColors.ControlDark;
            panel2.Location = new System.Drawing.Point(1014, 0);
            panel2.Margin = new System.Windows.Forms.Padding(0);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(1, 36);
            panel2.TabIndex = 8;

            #endregion

            #region ~ Master GridView Settings ~
            masterDetailPanel.BackColor = System.Drawing.SystemColors.Control;
            masterDetailPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            masterDetailPanel.Controls.Add(this.m_topTags);
            masterDetailPanel.Cursor = System.Windows.Forms.Cursors.Default;
            masterDetailPanel.Location = new System.Drawing.Point(0, 36);
            masterDetailPanel.Name = "topTagsPanel";
            masterDetailPanel.Size = new System.Drawing.Size(263, 258);
            masterDetailPanel.TabIndex = 4;
            #endregion

            #region ~ Filtersettings 1 ~
            m_topTags.Dock = System.Windows.Forms.DockStyle.Fill;
            m_topTags.Location = new System.Drawing.Point(0, 0);
            m_topTags.Model = null;
            m_topTags.Name = "m_topTags";
            m_topTags.Size = new System.Drawing.Size(261, 256);
            m_topTags.TabIndex = 0;
            m_topTags.ViewerContext = null;
            #endregion

            #region ~ Detail GridView Update Timer ~
            m_updateTimer.Tick += OnUpdateTimerTick;
            #endregion


            #region ~ 4-Way ContentPanel ~            
            m_contentPanel.BottomContent = m_bottomContent;
            m_contentPanel.BottomPanel = bottomTagsPanel;
            m_contentPanel.Controls.Add(headerPanel);
            m_contentPanel.Controls.Add(masterDetailPanel);
            m_contentPanel.Controls.Add(bottomTagsPanel);
            m_contentPanel.Controls.Add(m_rightPanel);
            m_contentPanel.Controls.Add(m_bottomContent);
            m_contentPanel.Controls.Add(m_topContent);
            m_contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            m_contentPanel.Header = headerPanel;
            m_contentPanel.Location = new System.Drawing.Point(0, 0);
            m_contentPanel.Name = "m_contentPanel";
            m_contentPanel.RightPanel = m_rightPanel;
            m_contentPanel.ShowBottom = false;
            m_contentPanel.ShowLeft = true;
            m_contentPanel.ShowRight = false;
            m_contentPanel.Size = new System.Drawing.Size(1052, 551);
            m_contentPanel.SplitLeft = 0.25f;
            m_contentPanel.SplitRight = 0.7f;
            m_contentPanel.SplitTop = 0.5f;
            m_contentPanel.TabIndex = 10;
            m_contentPanel.TopContent = m_topContent;
            m_contentPanel.TopPanel = masterDetailPanel;
            #endregion

            #region ~ Detail Panel ~
            m_bottomContent.BackColor = System.Drawing.SystemColors.Control;
            m_bottomContent.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            m_bottomContent.Controls.Add(m_bottomGridView);
            m_bottomContent.Controls.Add(m_detailsToolstrip);
            m_bottomContent.Controls.Add(m_detailsStatusbar);
            m_bottomContent.Cursor = System.Windows.Forms.Cursors.Default;
            m_bottomContent.Location = new System.Drawing.Point(267, 298);
            m_bottomContent.Name = "m_bottomContent";
            m_bottomContent.Size = new System.Drawing.Size(465, 253);
            m_bottomContent.TabIndex = 7;
            #endregion

            #region ~ Bottom GridView ~
            m_bottomGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            m_bottomGridView.HeaderContextMenu = null;
            m_bottomGridView.Location = new System.Drawing.Point(0, 25);
            m_bottomGridView.Name = "m_bottomGridView";
            m_bottomGridView.Size = new System.Drawing.Size(463, 209);
            m_bottomGridView.TabIndex = 2;
            m_bottomGridView.CellClick += m_bottomGridView_CellClick;
            #endregion

            #region ~ Detail GridView ToolStrip ~
            m_detailsToolstrip.BackColor = System.Drawing.SystemColors.Control;
            m_detailsToolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            m_detailsToolstrip.Location = new System.Drawing.Point(0, 0);
            m_detailsToolstrip.Name = "m_detailsToolstrip";
            m_detailsToolstrip.Size = new System.Drawing.Size(463, 25);
            m_detailsToolstrip.TabIndex = 4;
            m_detailsToolstrip.Text = "browserToolStrip1";
            #endregion

            #region ~ Detail GridView Status Bar ~
            m_detailsStatusbar.Dock = System.Windows.Forms.DockStyle.Bottom;
            m_detailsStatusbar.Location = new System.Drawing.Point(0, 234);
            m_detailsStatusbar.Name = "m_detailsStatusbar";
            m_detailsStatusbar.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            m_detailsStatusbar.Size = new System.Drawing.Size(463, 17);
            m_detailsStatusbar.TabIndex = 4;
            #endregion

            #region ~ Right Panel ~
            m_rightPanel.AutoSize = true;
            m_rightPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            m_rightPanel.BackColor = System.Drawing.SystemColors.Control;
            m_rightPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            m_rightPanel.ColumnCount = 2;
            m_rightPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            m_rightPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            m_rightPanel.Cursor = System.Windows.Forms.Cursors.Default;
            m_rightPanel.Location = new System.Drawing.Point(736, 36);
            m_rightPanel.Margin = new System.Windows.Forms.Padding(0);
            m_rightPanel.MinimumSize = new System.Drawing.Size(2, 100);
            m_rightPanel.Name = "m_rightPanel";
            m_rightPanel.RowCount = 2;
            m_rightPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            m_rightPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            m_rightPanel.Size = new System.Drawing.Size(316, 515);
            m_rightPanel.TabIndex = 6;
            #endregion

            #region ~ Master Panel ~
            m_topContent.BackColor = System.Drawing.SystemColors.Control;
            m_topContent.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            m_topContent.Controls.Add(m_topGridView);
            m_topContent.Controls.Add(m_masterToolstrip);
            m_topContent.Controls.Add(m_masterStatusbar);
            m_topContent.Cursor = System.Windows.Forms.Cursors.Default;
            m_topContent.Location = new System.Drawing.Point(267, 36);
            m_topContent.Name = "m_topContent";
            m_topContent.Size = new System.Drawing.Size(465, 258);
            m_topContent.TabIndex = 6;
            #endregion

            #region ~ Top GridView ~

            m_topGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            m_topGridView.HeaderContextMenu = null;
            m_topGridView.Location = new System.Drawing.Point(0, 25);
            m_topGridView.Name = "m_topGridView";
            m_topGridView.Size = new System.Drawing.Size(463, 214);
            m_topGridView.TabIndex = 1;
            m_topGridView.CellClick += m_topGridView_CellClick;
            #endregion

            #region ~ Master GridView ToolStrip ~
            m_masterToolstrip.BackColor = System.Drawing.SystemColors.Control;
            m_masterToolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            m_masterToolstrip.Location = new System.Drawing.Point(0, 0);
            m_masterToolstrip.Name = "m_masterToolstrip";
            m_masterToolstrip.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            m_masterToolstrip.Size = new System.Drawing.Size(463, 25);
            m_masterToolstrip.TabIndex = 0;
            m_masterToolstrip.Text = "browserToolStrip1";
            #endregion

            #region ~ Master GridView Status Bar ~

            m_masterStatusbar.Dock = System.Windows.Forms.DockStyle.Bottom;
            m_masterStatusbar.Location = new System.Drawing.Point(0, 239);
            m_masterStatusbar.Name = "m_masterStatusbar";
            m_masterStatusbar.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            m_masterStatusbar.Size = new System.Drawing.Size(463, 17);
            m_masterStatusbar.TabIndex = 3;
            #endregion


            #region ~ Form ~
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1052, 751);
            Controls.Add(m_contentPanel);
            MinimumSize = new System.Drawing.Size(900, 700);
            Name = "ObjectStoreDialog";
            Text = "Objects";
            bottomTagsPanel.ResumeLayout(false);
            headerPanel.ResumeLayout(false);
            headerPanel.PerformLayout();
            m_pinToolStrip.ResumeLayout(false);
            m_pinToolStrip.PerformLayout();
            masterDetailPanel.ResumeLayout(false);
            m_contentPanel.ResumeLayout(false);
            m_contentPanel.PerformLayout();
            m_bottomContent.ResumeLayout(false);
            m_bottomContent.PerformLayout();
            m_topContent.ResumeLayout(false);
            m_topContent.PerformLayout();
            ResumeLayout(false);
            #endregion

        }
        #endregion

        #endregion
    }
}
