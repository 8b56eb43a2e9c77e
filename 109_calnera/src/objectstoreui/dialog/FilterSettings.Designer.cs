namespace calnera.objectstoreui.dialog
{
    partial class FilterSettings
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
            BrowserControls.SegmentedControl.Segment segment1 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment segment2 = new BrowserControls.SegmentedControl.Segment();
            System.Windows.Forms.Panel tagContentPanel;
            this.m_listview = new BrowserControls.AutoCheckListView();
            System.Windows.Forms.ColumnHeader tagColumn;
            System.Windows.Forms.ContextMenuStrip tagContextMenu;
            this.m_renameTagToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem m_removeTagToolStripMenuItem;
            this.m_tagsLabel = new System.Windows.Forms.ToolStripLabel();
            this.m_orderName = new System.Windows.Forms.ToolStripButton();
            this.m_orderCount = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_All = new System.Windows.Forms.ToolStripButton();
            this.m_Any = new System.Windows.Forms.ToolStripButton();
            BrowserControls.PlainColorToolStrip tagToolStrip;
            BrowserControls.PlainColorToolStrip tagHeader;
            this.m_filterLabel = new System.Windows.Forms.ToolStripLabel();
            this.m_clearFilterButton = new System.Windows.Forms.ToolStripButton();
            System.Windows.Forms.Panel typeSep;
            System.Windows.Forms.Panel locationSep;
            System.Windows.Forms.Panel sepTag;
            System.Windows.Forms.Label typeLabel;
            System.Windows.Forms.Label locationLabel;
            System.Windows.Forms.PictureBox searchIcon;
            System.Windows.Forms.TableLayoutPanel tagSearchPanel;
            this.m_searchTextBox = new BrowserControls.ClearTextBox();
            System.Windows.Forms.Label showInViewerLabel;
            System.Windows.Forms.Panel showInViewerSep;
            System.Windows.Forms.Panel showInViewerPanel;
            this.m_showInViewer = new BrowserControls.SegmentedControl.SegmentedControl();
            this.m_typeFilter = new BrowserControls.SafeComboBox();
            this.typeLocationPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_currentZ = new System.Windows.Forms.CheckBox();
            this.m_currentT = new System.Windows.Forms.CheckBox();
            this.m_tagUpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.m_styleTagToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            tagContentPanel = new System.Windows.Forms.Panel();
            tagColumn = new System.Windows.Forms.ColumnHeader();
            tagContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            m_removeTagToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            tagToolStrip = new BrowserControls.PlainColorToolStrip();
            tagHeader = new BrowserControls.PlainColorToolStrip();
            typeSep = new System.Windows.Forms.Panel();
            locationSep = new System.Windows.Forms.Panel();
            sepTag = new System.Windows.Forms.Panel();
            typeLabel = new System.Windows.Forms.Label();
            locationLabel = new System.Windows.Forms.Label();
            searchIcon = new System.Windows.Forms.PictureBox();
            tagSearchPanel = new System.Windows.Forms.TableLayoutPanel();
            showInViewerLabel = new System.Windows.Forms.Label();
            showInViewerSep = new System.Windows.Forms.Panel();
            showInViewerPanel = new System.Windows.Forms.Panel();
            tagContentPanel.SuspendLayout();
            tagContextMenu.SuspendLayout();
            tagToolStrip.SuspendLayout();
            tagHeader.SuspendLayout();
            tagSearchPanel.SuspendLayout();
            showInViewerPanel.SuspendLayout();
            this.typeLocationPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tagContentPanel
            // 
            tagContentPanel.BackColor = System.Drawing.SystemColors.Window;
            tagContentPanel.Controls.Add(this.m_listview);
            tagContentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            tagContentPanel.Location = new System.Drawing.Point(0, 183);
            tagContentPanel.Name = "tagContentPanel";
            tagContentPanel.Padding = new System.Windows.Forms.Padding(9, 1, 0, 0);
            tagContentPanel.Size = new System.Drawing.Size(254, 117);
            tagContentPanel.TabIndex = 5;
            // 
            // m_listview
            // 
            this.m_listview.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_listview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            tagColumn});
            this.m_listview.ContextMenuStrip = tagContextMenu;
            this.m_listview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_listview.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.m_listview.HideSelection = false;
            this.m_listview.Location = new System.Drawing.Point(9, 1);
            this.m_listview.Name = "m_listview";
            this.m_listview.ShowItemToolTips = true;
            this.m_listview.Size = new System.Drawing.Size(245, 116);
            this.m_listview.TabIndex = 0;
            this.m_listview.UseCompatibleStateImageBehavior = false;
            this.m_listview.View = System.Windows.Forms.View.Details;
            this.m_listview.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.m_listview_ItemChecked);
            this.m_listview.SizeChanged += new System.EventHandler(this.m_listview_SizeChanged);
            // 
            // tagColumn
            // 
            tagColumn.Width = 241;
            // 
            // tagContextMenu
            // 
            tagContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            m_removeTagToolStripMenuItem,
            this.m_renameTagToolStripMenuItem,
            this.m_styleTagToolStripMenuItem});
            tagContextMenu.Name = "tagContextMenu";
            tagContextMenu.Size = new System.Drawing.Size(181, 92);
            tagContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.tagContextMenu_Opening);
            // 
            // m_renameTagToolStripMenuItem
            // 
            this.m_renameTagToolStripMenuItem.Name = "m_renameTagToolStripMenuItem";
            this.m_renameTagToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.m_renameTagToolStripMenuItem.Text = "Rename Tag";
            this.m_renameTagToolStripMenuItem.Click += new System.EventHandler(this.renameTagToolStripMenuItem_Click);
            // 
            // m_removeTagToolStripMenuItem
            // 
            m_removeTagToolStripMenuItem.Name = "removeTagToolStripMenuItem";
            m_removeTagToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            m_removeTagToolStripMenuItem.Text = "Delete Tag";
            m_removeTagToolStripMenuItem.Click += new System.EventHandler(this.removeTagToolStripMenuItem_Click);
            // 
            // tagToolStrip
            // 
            tagToolStrip.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            tagToolStrip.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(207)))), ((int)(((byte)(214)))), ((int)(((byte)(229)))));
            tagToolStrip.CanOverflow = false;
            tagSearchPanel.SetColumnSpan(tagToolStrip, 2);
            tagToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            tagToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            tagToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_tagsLabel,
            this.m_orderName,
            this.m_orderCount,
            this.toolStripSeparator1,
            this.m_All,
            this.m_Any});
            tagToolStrip.Location = new System.Drawing.Point(0, 1);
            tagToolStrip.Name = "tagToolStrip";
            tagToolStrip.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            tagToolStrip.Size = new System.Drawing.Size(254, 25);
            tagToolStrip.TabIndex = 1;
            // 
            // m_tagsLabel
            // 
            this.m_tagsLabel.Name = "m_tagsLabel";
            this.m_tagsLabel.Size = new System.Drawing.Size(33, 22);
            this.m_tagsLabel.Text = "Tags:";
            // 
            // m_orderName
            // 
            this.m_orderName.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.m_orderName.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_orderName.Image = global::TeltaTec.Resources.Images.Label_16x;
            this.m_orderName.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_orderName.Name = "m_orderName";
            this.m_orderName.Size = new System.Drawing.Size(23, 22);
            this.m_orderName.Text = "Order by name";
            this.m_orderName.Visible = false;
            this.m_orderName.Click += new System.EventHandler(this.orderName_Click);
            // 
            // m_orderCount
            // 
            this.m_orderCount.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.m_orderCount.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_orderCount.Image = global::TeltaTec.Resources.Images.Number_16x;
            this.m_orderCount.Name = "m_orderCount";
            this.m_orderCount.Size = new System.Drawing.Size(23, 22);
            this.m_orderCount.Text = "Order by Number of objects";
            this.m_orderCount.Visible = false;
            this.m_orderCount.Click += new System.EventHandler(this.orderCount_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            this.toolStripSeparator1.Visible = false;
            // 
            // m_All
            // 
            this.m_All.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.m_All.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_All.Image = global::TeltaTec.Resources.Images.Intersect_16x;
            this.m_All.Name = "m_All";
            this.m_All.Size = new System.Drawing.Size(23, 22);
            this.m_All.Text = "Show objects with all selected tags.";
            this.m_All.Click += new System.EventHandler(this.m_All_Click);
            // 
            // m_Any
            // 
            this.m_Any.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.m_Any.Checked = true;
            this.m_Any.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_Any.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_Any.Image = global::TeltaTec.Resources.Images.Union_16x;
            this.m_Any.Name = "m_Any";
            this.m_Any.Size = new System.Drawing.Size(23, 22);
            this.m_Any.Text = "Show objects with any selected tag.";
            this.m_Any.Click += new System.EventHandler(this.m_Any_Click);
            // 
            // tagHeader
            //
            tagHeader.BackColor = System.Drawing.SystemColors.ScrollBar;
            tagHeader.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            tagHeader.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_filterLabel,
            this.m_clearFilterButton});
            tagHeader.Location = new System.Drawing.Point(0, 0);
            tagHeader.Name = "header";
            tagHeader.Padding = new System.Windows.Forms.Padding(3, 0, 1, 0);
            tagHeader.Size = new System.Drawing.Size(254, 25);
            tagHeader.TabIndex = 1;
            // 
            // m_filterLabel
            // 
            this.m_filterLabel.Name = "m_filterLabel";
            this.m_filterLabel.Size = new System.Drawing.Size(33, 22);
            this.m_filterLabel.Text = "Filter";
            // 
            // m_clearFilterButton
            // 
            this.m_clearFilterButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.m_clearFilterButton.Image = global::TeltaTec.Resources.Images.clear_filter_icon_16;
            this.m_clearFilterButton.Name = "m_clearFilterButton";
            this.m_clearFilterButton.Size = new System.Drawing.Size(54, 22);
            this.m_clearFilterButton.Text = "Clear";
            this.m_clearFilterButton.Click += new System.EventHandler(this.clearFilterButton_Click);
            // 
            // typeSep
            // 
            typeSep.BackColor = System.Drawing.SystemColors.ControlDark;
            typeSep.Dock = System.Windows.Forms.DockStyle.Bottom;
            typeSep.Location = new System.Drawing.Point(0, 0);
            typeSep.Margin = new System.Windows.Forms.Padding(0);
            typeSep.Name = "typeSep";
            typeSep.Size = new System.Drawing.Size(254, 1);
            typeSep.TabIndex = 2;
            // 
            // locationSep
            // 
            locationSep.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            locationSep.BackColor = System.Drawing.SystemColors.ControlDark;
            locationSep.Location = new System.Drawing.Point(0, 49);
            locationSep.Margin = new System.Windows.Forms.Padding(0);
            locationSep.Name = "locationSep";
            locationSep.Size = new System.Drawing.Size(254, 1);
            locationSep.TabIndex = 3;
            // 
            // sepTag
            // 
            sepTag.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            sepTag.BackColor = System.Drawing.SystemColors.ControlDark;
            tagSearchPanel.SetColumnSpan(sepTag, 2);
            sepTag.Location = new System.Drawing.Point(0, 0);
            sepTag.Margin = new System.Windows.Forms.Padding(0);
            sepTag.Name = "sepTag";
            sepTag.Size = new System.Drawing.Size(254, 1);
            sepTag.TabIndex = 7;
            // 
            // typeLabel
            // 
            typeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            typeLabel.AutoSize = true;
            typeLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(207)))), ((int)(((byte)(214)))), ((int)(((byte)(229)))));
            typeLabel.Location = new System.Drawing.Point(0, 1);
            typeLabel.Margin = new System.Windows.Forms.Padding(0);
            typeLabel.Name = "typeLabel";
            typeLabel.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            typeLabel.Size = new System.Drawing.Size(254, 21);
            typeLabel.TabIndex = 5;
            typeLabel.Text = "Type:";
            // 
            // locationLabel
            // 
            locationLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            locationLabel.AutoSize = true;
            locationLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(207)))), ((int)(((byte)(214)))), ((int)(((byte)(229)))));
            locationLabel.Location = new System.Drawing.Point(0, 50);
            locationLabel.Margin = new System.Windows.Forms.Padding(0);
            locationLabel.Name = "locationLabel";
            locationLabel.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            locationLabel.Size = new System.Drawing.Size(254, 21);
            locationLabel.TabIndex = 5;
            locationLabel.Text = "Location:";
            // 
            // searchIcon
            // 
            searchIcon.Anchor = System.Windows.Forms.AnchorStyles.Left;
            searchIcon.Image = global::TeltaTec.Resources.Images.Search_16xMD;
            searchIcon.Location = new System.Drawing.Point(3, 29);
            searchIcon.Name = "searchIcon";
            searchIcon.Size = new System.Drawing.Size(16, 16);
            searchIcon.TabIndex = 1;
            // 
            // tagSearchPanel
            // 
            tagSearchPanel.AutoSize = true;
            tagSearchPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            tagSearchPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(207)))), ((int)(((byte)(214)))), ((int)(((byte)(229)))));
            tagSearchPanel.ColumnCount = 2;
            tagSearchPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tagSearchPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tagSearchPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            tagSearchPanel.Controls.Add(sepTag, 0, 0);
            tagSearchPanel.Controls.Add(tagToolStrip, 0, 1);
            tagSearchPanel.Controls.Add(searchIcon, 0, 2);
            tagSearchPanel.Controls.Add(this.m_searchTextBox, 1, 2);
            tagSearchPanel.Dock = System.Windows.Forms.DockStyle.Top;
            tagSearchPanel.Location = new System.Drawing.Point(0, 135);
            tagSearchPanel.Name = "tagSearchPanel";
            tagSearchPanel.RowCount = 3;
            tagSearchPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 1F));
            tagSearchPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tagSearchPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tagSearchPanel.Size = new System.Drawing.Size(254, 48);
            tagSearchPanel.TabIndex = 6;
            // 
            // m_searchTextBox
            // 
            this.m_searchTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_searchTextBox.Location = new System.Drawing.Point(22, 26);
            this.m_searchTextBox.Margin = new System.Windows.Forms.Padding(0, 0, 2, 2);
            this.m_searchTextBox.Name = "m_searchTextBox";
            this.m_searchTextBox.Size = new System.Drawing.Size(230, 20);
            this.m_searchTextBox.TabIndex = 0;
            this.m_searchTextBox.TextChanged += new System.EventHandler(this.m_filter_TextChanged);
            // 
            // showInViewerLabel
            // 
            showInViewerLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(207)))), ((int)(((byte)(214)))), ((int)(((byte)(229)))));
            showInViewerLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            showInViewerLabel.Location = new System.Drawing.Point(0, 291);
            showInViewerLabel.Margin = new System.Windows.Forms.Padding(0);
            showInViewerLabel.Name = "showInViewerLabel";
            showInViewerLabel.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            showInViewerLabel.Size = new System.Drawing.Size(254, 21);
            showInViewerLabel.TabIndex = 7;
            showInViewerLabel.Text = "Show in viewer:";
            // 
            // showInViewerSep
            // 
            showInViewerSep.BackColor = System.Drawing.SystemColors.ControlDark;
            showInViewerSep.Dock = System.Windows.Forms.DockStyle.Bottom;
            showInViewerSep.Location = new System.Drawing.Point(0, 290);
            showInViewerSep.Margin = new System.Windows.Forms.Padding(0);
            showInViewerSep.Name = "showInViewerSep";
            showInViewerSep.Size = new System.Drawing.Size(296, 1);
            showInViewerSep.TabIndex = 8;
            // 
            // showInViewerPanel
            // 
            showInViewerPanel.AutoSize = true;
            showInViewerPanel.BackColor = System.Drawing.SystemColors.Window;
            showInViewerPanel.Controls.Add(this.m_showInViewer);
            showInViewerPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            showInViewerPanel.Location = new System.Drawing.Point(0, 316);
            showInViewerPanel.Margin = new System.Windows.Forms.Padding(0);
            showInViewerPanel.Name = "showInViewerPanel";
            showInViewerPanel.Size = new System.Drawing.Size(296, 30);
            showInViewerPanel.TabIndex = 9;
            // 
            // m_showInViewer
            // 
            this.m_showInViewer.BorderStyle = BrowserControls.SegmentedControl.SegmentBorderStyle.None;
            this.m_showInViewer.Centered = false;
            this.m_showInViewer.ImageMargins = new System.Windows.Forms.Padding(0, 4, 0, 4);
            this.m_showInViewer.Location = new System.Drawing.Point(15, 3);
            this.m_showInViewer.Name = "m_showInViewer";
            segment1.Label = "All";
            segment1.Width = 60;
            segment2.Label = "Selected";
            segment2.Width = 90;
            this.m_showInViewer.Segments.Add(segment1);
            this.m_showInViewer.Segments.Add(segment2);
            this.m_showInViewer.SelectedIndex = 0;
            this.m_showInViewer.Size = new System.Drawing.Size(200, 24);
            this.m_showInViewer.TabIndex = 0;
            this.m_showInViewer.SelectionChanged += new BrowserControls.SegmentedControl.SelectionChangedEventHandler(this.m_showInViewer_SelectionChanged);
            // 
            // m_typeFilter
            // 
            this.m_typeFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_typeFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_typeFilter.FormattingEnabled = true;
            this.m_typeFilter.Location = new System.Drawing.Point(13, 25);
            this.m_typeFilter.Margin = new System.Windows.Forms.Padding(13, 3, 3, 3);
            this.m_typeFilter.Name = "m_typeFilter";
            this.m_typeFilter.Size = new System.Drawing.Size(238, 21);
            this.m_typeFilter.TabIndex = 1;
            this.m_typeFilter.SelectedIndexChanged += new System.EventHandler(this.m_typeFilter_SelectedIndexChanged);
            // 
            // typeLocationPanel
            // 
            this.typeLocationPanel.AutoSize = true;
            this.typeLocationPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            this.typeLocationPanel.BackColor = System.Drawing.SystemColors.Window;
            this.typeLocationPanel.ColumnCount = 1;
            this.typeLocationPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.typeLocationPanel.Controls.Add(typeSep, 0, 0);
            this.typeLocationPanel.Controls.Add(typeLabel, 0, 1);
            this.typeLocationPanel.Controls.Add(this.m_typeFilter, 0, 2);
            this.typeLocationPanel.Controls.Add(locationSep, 0, 3);
            this.typeLocationPanel.Controls.Add(locationLabel, 0, 4);
            this.typeLocationPanel.Controls.Add(this.m_currentZ, 0, 5);
            this.typeLocationPanel.Controls.Add(this.m_currentT, 0, 6);
            this.typeLocationPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.typeLocationPanel.Location = new System.Drawing.Point(0, 25);
            this.typeLocationPanel.Name = "typeLocationPanel";
            this.typeLocationPanel.RowCount = 7;
            this.typeLocationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 1F));
            this.typeLocationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.typeLocationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.typeLocationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 1F));
            this.typeLocationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.typeLocationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.typeLocationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.typeLocationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.typeLocationPanel.Size = new System.Drawing.Size(254, 110);
            this.typeLocationPanel.TabIndex = 2;
            // 
            // m_currentZ
            // 
            this.m_currentZ.AutoSize = true;
            this.m_currentZ.Location = new System.Drawing.Point(13, 74);
            this.m_currentZ.Margin = new System.Windows.Forms.Padding(13, 3, 0, 0);
            this.m_currentZ.Name = "m_currentZ";
            this.m_currentZ.Size = new System.Drawing.Size(90, 17);
            this.m_currentZ.TabIndex = 1;
            this.m_currentZ.Text = "Current Plane";
            this.m_currentZ.UseVisualStyleBackColor = true;
            this.m_currentZ.CheckedChanged += new System.EventHandler(this.m_currentZ_CheckedChanged);
            // 
            // m_currentT
            // 
            this.m_currentT.AutoSize = true;
            this.m_currentT.Location = new System.Drawing.Point(13, 91);
            this.m_currentT.Margin = new System.Windows.Forms.Padding(13, 0, 0, 2);
            this.m_currentT.Name = "m_currentT";
            this.m_currentT.Size = new System.Drawing.Size(113, 17);
            this.m_currentT.TabIndex = 2;
            this.m_currentT.Text = "Current Time Point";
            this.m_currentT.UseVisualStyleBackColor = true;
            this.m_currentT.CheckedChanged += new System.EventHandler(this.m_currentT_CheckedChanged);
            // 
            // m_tagUpdateTimer
            // 
            this.m_tagUpdateTimer.Tick += new System.EventHandler(this.m_tagUpdateTimer_Tick);
            // 
            // m_styleTagToolStripMenuItem
            // 
            this.m_styleTagToolStripMenuItem.Name = "m_styleTagToolStripMenuItem";
            this.m_styleTagToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.m_styleTagToolStripMenuItem.Text = "Set Object Style...";
            this.m_styleTagToolStripMenuItem.Click += new System.EventHandler(this.styleTagToolStripMenuItem_Click);
            // 
            // FilterSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(tagContentPanel);
            this.Controls.Add(showInViewerSep);
            this.Controls.Add(showInViewerLabel);
            this.Controls.Add(showInViewerPanel);
            this.Controls.Add(tagSearchPanel);
            this.Controls.Add(this.typeLocationPanel);
            this.Controls.Add(tagHeader);
            this.Name = "FilterSettings";
            this.Size = new System.Drawing.Size(254, 300);
            tagContentPanel.ResumeLayout(false);
            tagContextMenu.ResumeLayout(false);
            tagToolStrip.ResumeLayout(false);
            tagToolStrip.PerformLayout();
            tagHeader.ResumeLayout(false);
            tagHeader.PerformLayout();
            tagSearchPanel.ResumeLayout(false);
            tagSearchPanel.PerformLayout();
            showInViewerPanel.ResumeLayout(false);
            this.typeLocationPanel.ResumeLayout(false);
            this.typeLocationPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private BrowserControls.AutoCheckListView m_listview;
        private BrowserControls.ClearTextBox m_searchTextBox;
        private System.Windows.Forms.ToolStripButton m_All;
        private System.Windows.Forms.ToolStripButton m_Any;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton m_orderName;
        private System.Windows.Forms.ToolStripButton m_orderCount;
        private System.Windows.Forms.ToolStripButton m_clearFilterButton;
        private BrowserControls.SafeComboBox m_typeFilter;
        private System.Windows.Forms.TableLayoutPanel typeLocationPanel;
        private System.Windows.Forms.CheckBox m_currentT;
        private System.Windows.Forms.CheckBox m_currentZ;
        private System.Windows.Forms.ToolStripLabel m_tagsLabel;
        private System.Windows.Forms.Timer m_tagUpdateTimer;
        private System.Windows.Forms.ToolStripLabel m_filterLabel;
        private System.Windows.Forms.ToolStripMenuItem m_renameTagToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_styleTagToolStripMenuItem;
        private BrowserControls.SegmentedControl.SegmentedControl m_showInViewer;
    }
}
