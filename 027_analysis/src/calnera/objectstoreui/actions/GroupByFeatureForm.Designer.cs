namespace calnera.objectstoreui.actions
{
    partial class GroupByFeatureForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private BrowserControls.SegmentedControl.SegmentedControl segmentedControl1;
        private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private BrowserControls.SafeComboBox m_featureComboBox;
        private System.Windows.Forms.Label m_binLabel;
        private System.Windows.Forms.Label m_minLabel;
        private System.Windows.Forms.Label m_maxLabel;
        private calnera.shareui.controls.SplitUnitField m_minTextBox;
        private calnera.shareui.controls.SplitUnitField m_maxTextBox;
        private System.Windows.Forms.NumericUpDown m_binCountUpDown;
        private System.Windows.Forms.Button m_createGroupsButton;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox m_filterTags;
        private System.Windows.Forms.Label label4;
        private BrowserControls.SegmentedControl.SegmentedControl m_grouping;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.segmentedControl1 = new BrowserControls.SegmentedControl.SegmentedControl();
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_binLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_featureComboBox = new BrowserControls.SafeComboBox();
            this.m_minLabel = new System.Windows.Forms.Label();
            this.m_maxLabel = new System.Windows.Forms.Label();
            this.m_minTextBox = new calnera.shareui.controls.SplitUnitField();
            this.m_maxTextBox = new calnera.shareui.controls.SplitUnitField();
            this.m_binCountUpDown = new System.Windows.Forms.NumericUpDown();
            this.m_createGroupsButton = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.m_filterTags = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.m_grouping = new BrowserControls.SegmentedControl.SegmentedControl();
            this.m_tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_binCountUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // segmentedControl1
            // 
            this.m_tableLayoutPanel.SetColumnSpan(this.segmentedControl1, 2);
            this.segmentedControl1.ImageMargins = new System.Windows.Forms.Padding(0, 4, 0, 4);
            this.segmentedControl1.Location = new System.Drawing.Point(129, 102);
            this.segmentedControl1.Margin = new System.Windows.Forms.Padding(0, 8, 3, 3);
            this.segmentedControl1.Name = "segmentedControl1";
            this.segmentedControl1.Segments.Add(new BrowserControls.SegmentedControl.Segment()
            {
                Label = "Binning",
                Width = 60
            });
            this.segmentedControl1.Segments.Add(new BrowserControls.SegmentedControl.Segment()
            {
                Label = "User-defined ranges",
                Width = 120
            });
            this.segmentedControl1.SelectedIndex = 1;
            this.segmentedControl1.Size = new System.Drawing.Size(184, 20);
            this.segmentedControl1.TabIndex = 3;
            this.segmentedControl1.Text = "segmentedControl1";
            this.segmentedControl1.SelectionChanged += new BrowserControls.SegmentedControl.SelectionChangedEventHandler(this.HandleModeSelectionChanged);
            // 
            // m_tableLayoutPanel
            //
            this.m_tableLayoutPanel.ColumnCount = 3;
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tableLayoutPanel.Controls.Add(this.m_binLabel, 0, 4);
            this.m_tableLayoutPanel.Controls.Add(this.segmentedControl1, 1, 3);
            this.m_tableLayoutPanel.Controls.Add(this.label1, 0, 0);
            this.m_tableLayoutPanel.Controls.Add(this.label2, 0, 3);
            this.m_tableLayoutPanel.Controls.Add(this.m_featureComboBox, 1, 0);
            this.m_tableLayoutPanel.Controls.Add(this.m_minLabel, 0, 5);
            this.m_tableLayoutPanel.Controls.Add(this.m_maxLabel, 0, 6);
            this.m_tableLayoutPanel.Controls.Add(this.m_minTextBox, 1, 5);
            this.m_tableLayoutPanel.Controls.Add(this.m_maxTextBox, 1, 6);
            this.m_tableLayoutPanel.Controls.Add(this.m_binCountUpDown, 1, 4);
            this.m_tableLayoutPanel.Controls.Add(this.m_createGroupsButton, 2, 7);
            this.m_tableLayoutPanel.Controls.Add(this.label3, 0, 1);
            this.m_tableLayoutPanel.Controls.Add(this.m_filterTags, 1, 1);
            this.m_tableLayoutPanel.Controls.Add(this.label4, 0, 2);
            this.m_tableLayoutPanel.Controls.Add(this.m_grouping,  1, 2);
            this.m_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tableLayoutPanel.Location = new System.Drawing.Point(0, 67);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            this.m_tableLayoutPanel.Padding = new System.Windows.Forms.Padding(10);
            this.m_tableLayoutPanel.RowCount = 8;
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tableLayoutPanel.Size = new System.Drawing.Size(540, 258);
            this.m_tableLayoutPanel.TabIndex = 5;
            // 
            // m_binLabel
            // 
            this.m_binLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_binLabel.AutoSize = true;
            this.m_binLabel.Location = new System.Drawing.Point(45, 134);
            this.m_binLabel.Name = "m_binLabel";
            this.m_binLabel.Size = new System.Drawing.Size(81, 13);
            this.m_binLabel.TabIndex = 8;
            this.m_binLabel.Text = "Number of bins:";
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(80, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Feature:";
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 103);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(113, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Group definition mode:";
            // 
            // m_featureComboBox
            // 
            this.m_featureComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tableLayoutPanel.SetColumnSpan(this.m_featureComboBox, 2);
            this.m_featureComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_featureComboBox.FormattingEnabled = true;
            this.m_featureComboBox.Location = new System.Drawing.Point(132, 13);
            this.m_featureComboBox.Name = "m_featureComboBox";
            this.m_featureComboBox.Size = new System.Drawing.Size(395, 21);
            this.m_featureComboBox.TabIndex = 1;
            this.m_featureComboBox.SelectedIndexChanged += new System.EventHandler(this.HandleFeatureSelectedIndexChanged);
            // 
            // m_minLabel
            // 
            this.m_minLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_minLabel.AutoSize = true;
            this.m_minLabel.Location = new System.Drawing.Point(28, 163);
            this.m_minLabel.Name = "m_minLabel";
            this.m_minLabel.Size = new System.Drawing.Size(98, 13);
            this.m_minLabel.TabIndex = 9;
            this.m_minLabel.Text = "Lower range value:";
            // 
            // m_maxLabel
            // 
            this.m_maxLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_maxLabel.AutoSize = true;
            this.m_maxLabel.Location = new System.Drawing.Point(28, 190);
            this.m_maxLabel.Name = "m_maxLabel";
            this.m_maxLabel.Size = new System.Drawing.Size(98, 13);
            this.m_maxLabel.TabIndex = 9;
            this.m_maxLabel.Text = "Upper range value:";
            // 
            // m_minTextBox
            // 
            this.m_minTextBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_minTextBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_minTextBox.Location = new System.Drawing.Point(132, 159);
            this.m_minTextBox.MinimumSize = new System.Drawing.Size(20, 21);
            this.m_minTextBox.Name = "m_minTextBox";
            this.m_minTextBox.NumberFormat = null;
            this.m_minTextBox.Size = new System.Drawing.Size(120, 21);
            this.m_minTextBox.TabIndex = 5;
            this.m_minTextBox.UnitValue = null;
            this.m_minTextBox.UnitValuePropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.HandleMinMaxChanged);
            // 
            // m_maxTextBox
            // 
            this.m_maxTextBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_maxTextBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_maxTextBox.Location = new System.Drawing.Point(132, 186);
            this.m_maxTextBox.MinimumSize = new System.Drawing.Size(20, 21);
            this.m_maxTextBox.Name = "m_maxTextBox";
            this.m_maxTextBox.NumberFormat = null;
            this.m_maxTextBox.Size = new System.Drawing.Size(120, 21);
            this.m_maxTextBox.TabIndex = 6;
            this.m_maxTextBox.UnitValue = null;
            this.m_maxTextBox.UnitValuePropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.HandleMinMaxChanged);
            // 
            // m_binCountUpDown
            // 
            this.m_binCountUpDown.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_binCountUpDown.Location = new System.Drawing.Point(132, 133);
            this.m_binCountUpDown.Margin = new System.Windows.Forms.Padding(3, 8, 3, 3);
            this.m_binCountUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_binCountUpDown.Name = "m_binCountUpDown";
            this.m_binCountUpDown.Size = new System.Drawing.Size(120, 20);
            this.m_binCountUpDown.TabIndex = 4;
            this.m_binCountUpDown.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // m_createGroupsButton
            // 
            this.m_createGroupsButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.m_createGroupsButton.AutoSize = true;
            this.m_createGroupsButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_createGroupsButton.Location = new System.Drawing.Point(422, 222);
            this.m_createGroupsButton.Name = "m_createGroupsButton";
            this.m_createGroupsButton.Size = new System.Drawing.Size(105, 23);
            this.m_createGroupsButton.TabIndex = 20;
            this.m_createGroupsButton.Text = "Recreate groups...";
            this.m_createGroupsButton.UseVisualStyleBackColor = true;
            this.m_createGroupsButton.Click += new System.EventHandler(this.HandleCreateGroupsClick);
            // 
            // label3
            // 
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(64, 43);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(62, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "Group tags:";
            // 
            // m_filterTags
            // 
            this.m_filterTags.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_filterTags.AutoSize = true;
            this.m_filterTags.Checked = true;
            this.m_filterTags.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_filterTags.Location = new System.Drawing.Point(132, 43);
            this.m_filterTags.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
            this.m_filterTags.Name = "m_filterTags";
            this.m_filterTags.Size = new System.Drawing.Size(122, 17);
            this.m_filterTags.TabIndex = 2;
            this.m_filterTags.Text = "Add active filter tags";
            this.m_filterTags.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(73, 72);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(53, 13);
            this.label4.TabIndex = 21;
            this.label4.Text = "Grouping:";
            // 
            // m_grouping
            // 
            this.m_tableLayoutPanel.SetColumnSpan(this.m_grouping, 2);
            this.m_grouping.ImageMargins = new System.Windows.Forms.Padding(0, 4, 0, 4);
            this.m_grouping.Location = new System.Drawing.Point(129, 71);
            this.m_grouping.Margin = new System.Windows.Forms.Padding(0, 8, 3, 3);
            this.m_grouping.Name = "m_grouping";
            this.m_grouping.Segments.Add(new BrowserControls.SegmentedControl.Segment()
            {
                Label = "By group and tag",
                Width = 110
            });
            this.m_grouping.Segments.Add(new BrowserControls.SegmentedControl.Segment()
            {
                Label = "By group",
                Width = 60
            });
            this.m_grouping.Segments.Add(new BrowserControls.SegmentedControl.Segment()
            {
                Label = "By tag",
                Width = 60
            });
            this.m_grouping.SelectedIndex = 1;
            this.m_grouping.Size = new System.Drawing.Size(230, 20);
            this.m_grouping.TabIndex = 22;
            this.m_grouping.Text = "segmentedControl2";
            // 
            // GroupByFeatureForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(540, 368);
            this.Controls.Add(this.m_tableLayoutPanel);
            this.FinishButtonText = "&OK";
            this.InfoHeader = "Define feature ranges for grouping";
            this.InfoMessage = "Select a feature and define how the selected objects shall be grouped by its featu" +
                "re value.";
            this.Name = "GroupByFeatureForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Group Objects by Feature";
            this.Controls.SetChildIndex(this.m_tableLayoutPanel, 0);
            this.m_tableLayoutPanel.ResumeLayout(false);
            this.m_tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_binCountUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
