namespace analysis.operations.ui.featurefilter
{
    partial class FeatureFilterPartSettingsControl
    {
        private System.ComponentModel.IContainer components;
        private BrowserControls.SafePopupComboBox m_featureComboBox;
        private BrowserControls.ComboBoxLight m_comparisonModeComboBox;
        private calnera.shareui.controls.UnitTextBox m_value1TextBox;
        private calnera.shareui.controls.UnitTextBox m_value2TextBox;
        private BrowserControls.ImageButton m_removeButton1;
        private System.Windows.Forms.Panel m_ratioPanel;
        private System.Windows.Forms.Label m_line;
        private System.Windows.Forms.Label m_yLabel;
        private System.Windows.Forms.Label m_xLabel;
        private BrowserControls.SafePopupComboBox m_denominatorComboBox;
        private System.Windows.Forms.ToolTip m_toolTip;
        private System.Windows.Forms.TableLayoutPanel m_featurePanel;
        private System.Windows.Forms.TableLayoutPanel m_tagsPanel;
        private System.Windows.Forms.TableLayoutPanel m_typePanel;
        private BrowserControls.ComboBoxLight m_typeComboBox;
        private BrowserControls.ComboBoxLight m_tagComboBox;
        private BrowserControls.ComboBoxLight m_tagContainsModeComboBox;
        private BrowserControls.ImageButton m_removeButton2;
        private BrowserControls.ImageButton m_removeButton3;
        private System.Windows.Forms.Panel m_border;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.Label typeLabel;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeatureFilterPartSettingsControl));
            this.m_featureComboBox = new BrowserControls.SafePopupComboBox();
            this.m_comparisonModeComboBox = new BrowserControls.ComboBoxLight();
            this.m_value1TextBox = new calnera.shareui.controls.UnitTextBox();
            this.m_value2TextBox = new calnera.shareui.controls.UnitTextBox();
            this.m_removeButton1 = new BrowserControls.ImageButton();
            this.m_denominatorComboBox = new BrowserControls.SafePopupComboBox();
            this.m_ratioPanel = new System.Windows.Forms.Panel();
            this.m_line = new System.Windows.Forms.Label();
            this.m_yLabel = new System.Windows.Forms.Label();
            this.m_xLabel = new System.Windows.Forms.Label();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_typeComboBox = new BrowserControls.ComboBoxLight();
            this.m_tagComboBox = new BrowserControls.ComboBoxLight();
            this.m_tagContainsModeComboBox = new BrowserControls.ComboBoxLight();
            this.m_removeButton3 = new BrowserControls.ImageButton();
            this.m_removeButton2 = new BrowserControls.ImageButton();
            this.m_featurePanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_tagsPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_typePanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_border = new System.Windows.Forms.Panel();
            typeLabel = new System.Windows.Forms.Label();
            this.m_ratioPanel.SuspendLayout();
            this.m_featurePanel.SuspendLayout();
            this.m_tagsPanel.SuspendLayout();
            this.m_typePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // typeLabel
            // 
            typeLabel.AutoSize = true;
            typeLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            typeLabel.Location = new System.Drawing.Point(10, 0);
            typeLabel.Name = "typeLabel";
            typeLabel.Size = new System.Drawing.Size(53, 27);
            typeLabel.TabIndex = 15;
            typeLabel.Text = "Is of type:";
            typeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_featureComboBox
            // 
            this.m_featurePanel.SetColumnSpan(this.m_featureComboBox, 3);
            this.m_featureComboBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_featureComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_featureComboBox.DropDownWidth = 250;
            this.m_featureComboBox.FormattingEnabled = true;
            this.m_featureComboBox.Location = new System.Drawing.Point(33, 3);
            this.m_featureComboBox.Name = "m_featureComboBox";
            this.m_featureComboBox.Size = new System.Drawing.Size(100, 21);
            this.m_featureComboBox.TabIndex = 4;
            this.m_featureComboBox.Click += new System.EventHandler(this.m_featureComboBox_Clicked);
            // 
            // m_comparisonModeComboBox
            // 
            this.m_comparisonModeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_featurePanel.SetColumnSpan(this.m_comparisonModeComboBox, 2);
            this.m_comparisonModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comparisonModeComboBox.FormattingEnabled = true;
            this.m_comparisonModeComboBox.Location = new System.Drawing.Point(10, 56);
            this.m_comparisonModeComboBox.Name = "m_comparisonModeComboBox";
            this.m_comparisonModeComboBox.Size = new System.Drawing.Size(51, 21);
            this.m_comparisonModeComboBox.TabIndex = 5;
            this.m_toolTip.SetToolTip(this.m_comparisonModeComboBox, resources.GetString("m_comparisonModeComboBox.ToolTip"));
            this.m_comparisonModeComboBox.SelectedIndexChanged += new System.EventHandler(this.m_comparisonMode_SelectedIndexChanged);
            // 
            // m_value1TextBox
            // 
            this.m_value1TextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_value1TextBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_value1TextBox.Location = new System.Drawing.Point(67, 56);
            this.m_value1TextBox.MinimumSize = new System.Drawing.Size(20, 21);
            this.m_value1TextBox.Name = "m_value1TextBox";
            this.m_value1TextBox.NumberFormat = "";
            this.m_value1TextBox.Size = new System.Drawing.Size(30, 21);
            this.m_value1TextBox.TabIndex = 6;
            this.m_toolTip.SetToolTip(this.m_value1TextBox, "First threshold for comparing feature values. In case of range modes ([a, b] or ¬[a,b]) this  threshold depicts a.");
            this.m_value1TextBox.UnitValue = null;
            this.m_value1TextBox.UnitValuePropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.m_valueTextBox_UnitValuePropertyChanged);
            // 
            // m_value2TextBox
            // 
            this.m_value2TextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_value2TextBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_value2TextBox.Location = new System.Drawing.Point(103, 56);
            this.m_value2TextBox.MinimumSize = new System.Drawing.Size(20, 21);
            this.m_value2TextBox.Name = "m_value2TextBox";
            this.m_value2TextBox.NumberFormat = "";
            this.m_value2TextBox.Size = new System.Drawing.Size(30, 21);
            this.m_value2TextBox.TabIndex = 7;
            this.m_toolTip.SetToolTip(this.m_value2TextBox, "This  threshold depicts b of range modes ([a, b] or ¬[a,b])\r\n");
            this.m_value2TextBox.UnitValue = null;
            this.m_value2TextBox.UnitValuePropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.m_value2TextBox_UnitValuePropertyChanged);
            // 
            // m_removeButton1
            // 
            this.m_removeButton1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_removeButton1.ImageNormal = global::analysis.operations.ui.Properties.Resources.remove_16;
            this.m_removeButton1.Location = new System.Drawing.Point(139, 3);
            this.m_removeButton1.Name = "m_removeButton1";
            this.m_removeButton1.OwnsImages = false;
            this.m_removeButton1.Size = new System.Drawing.Size(21, 21);
            this.m_removeButton1.TabIndex = 9;
            this.m_toolTip.SetToolTip(this.m_removeButton1, "Remove this filter criterion.");
            this.m_removeButton1.Click += new System.EventHandler(this.m_removeButton_Click);
            // 
            // m_denominatorComboBox
            // 
            this.m_denominatorComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_featurePanel.SetColumnSpan(this.m_denominatorComboBox, 3);
            this.m_denominatorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_denominatorComboBox.DropDownWidth = 250;
            this.m_denominatorComboBox.FormattingEnabled = true;
            this.m_denominatorComboBox.Location = new System.Drawing.Point(33, 29);
            this.m_denominatorComboBox.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.m_denominatorComboBox.Name = "m_denominatorComboBox";
            this.m_denominatorComboBox.Size = new System.Drawing.Size(100, 21);
            this.m_denominatorComboBox.TabIndex = 11;
            this.m_denominatorComboBox.Click += new System.EventHandler(this.m_denominatorComboBox_Clicked);
            // 
            // m_ratioPanel
            // 
            this.m_ratioPanel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_ratioPanel.AutoSize = true;
            this.m_ratioPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_ratioPanel.Controls.Add(this.m_line);
            this.m_ratioPanel.Controls.Add(this.m_yLabel);
            this.m_ratioPanel.Controls.Add(this.m_xLabel);
            this.m_ratioPanel.Location = new System.Drawing.Point(10, 1);
            this.m_ratioPanel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.m_ratioPanel.Name = "m_ratioPanel";
            this.m_featurePanel.SetRowSpan(this.m_ratioPanel, 2);
            this.m_ratioPanel.Size = new System.Drawing.Size(20, 51);
            this.m_ratioPanel.TabIndex = 9;
            // 
            // m_line
            // 
            this.m_line.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_line.Location = new System.Drawing.Point(0, 25);
            this.m_line.Margin = new System.Windows.Forms.Padding(0);
            this.m_line.Name = "m_line";
            this.m_line.Size = new System.Drawing.Size(15, 1);
            this.m_line.TabIndex = 16;
            // 
            // m_yLabel
            // 
            this.m_yLabel.Location = new System.Drawing.Point(0, 26);
            this.m_yLabel.Margin = new System.Windows.Forms.Padding(0);
            this.m_yLabel.Name = "m_yLabel";
            this.m_yLabel.Size = new System.Drawing.Size(20, 25);
            this.m_yLabel.TabIndex = 15;
            this.m_yLabel.Text = "B:";
            this.m_yLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_xLabel
            // 
            this.m_xLabel.Location = new System.Drawing.Point(0, 0);
            this.m_xLabel.Margin = new System.Windows.Forms.Padding(0);
            this.m_xLabel.Name = "m_xLabel";
            this.m_xLabel.Size = new System.Drawing.Size(20, 25);
            this.m_xLabel.TabIndex = 14;
            this.m_xLabel.Text = "A: ";
            this.m_xLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_typeComboBox
            // 
            this.m_typeComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_typeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_typeComboBox.FormattingEnabled = true;
            this.m_typeComboBox.Items.AddRange(new object[] {
            "Group",
            "Marker",
            "Region",
            "Segment",
            "Track"});
            this.m_typeComboBox.Location = new System.Drawing.Point(69, 3);
            this.m_typeComboBox.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.m_typeComboBox.Name = "m_typeComboBox";
            this.m_typeComboBox.Size = new System.Drawing.Size(64, 21);
            this.m_typeComboBox.TabIndex = 16;
            this.m_toolTip.SetToolTip(this.m_typeComboBox, "Select a type to filter objects.");
            this.m_typeComboBox.SelectedIndexChanged += new System.EventHandler(this.m_typeComboBox_SelectedIndexChanged);
            // 
            // m_tagComboBox
            // 
            this.m_tagComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.m_tagComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.m_tagComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tagComboBox.FormattingEnabled = true;
            this.m_tagComboBox.Items.AddRange(new object[] {
            "Contains tag",
            "Not contains tag"});
            this.m_tagComboBox.Location = new System.Drawing.Point(98, 3);
            this.m_tagComboBox.Name = "m_tagComboBox";
            this.m_tagComboBox.Size = new System.Drawing.Size(35, 21);
            this.m_tagComboBox.TabIndex = 18;
            this.m_toolTip.SetToolTip(this.m_tagComboBox, "Insert the tag for filtering.");
            this.m_tagComboBox.TextChanged += new System.EventHandler(this.m_tagComboBox_TextChanged);
            this.m_tagComboBox.DropDown += new System.EventHandler(this.m_tagComboBox_DropDown);
            // 
            // m_tagContainsModeComboBox
            // 
            this.m_tagContainsModeComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tagContainsModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_tagContainsModeComboBox.FormattingEnabled = true;
            this.m_tagContainsModeComboBox.Items.AddRange(new object[] {
            "Has tag",
            "Has not tag"});
            this.m_tagContainsModeComboBox.Location = new System.Drawing.Point(10, 3);
            this.m_tagContainsModeComboBox.Name = "m_tagContainsModeComboBox";
            this.m_tagContainsModeComboBox.Size = new System.Drawing.Size(82, 21);
            this.m_tagContainsModeComboBox.TabIndex = 17;
            this.m_toolTip.SetToolTip(this.m_tagContainsModeComboBox, "Select whether the object has to contain the tag or not.");
            this.m_tagContainsModeComboBox.SelectedIndexChanged += new System.EventHandler(this.m_tagContainsModeComboBox_SelectedIndexChanged);
            // 
            // m_removeButton3
            // 
            this.m_removeButton3.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_removeButton3.ImageNormal = global::analysis.operations.ui.Properties.Resources.remove_16;
            this.m_removeButton3.Location = new System.Drawing.Point(139, 3);
            this.m_removeButton3.Name = "m_removeButton3";
            this.m_removeButton3.OwnsImages = false;
            this.m_removeButton3.Size = new System.Drawing.Size(21, 21);
            this.m_removeButton3.TabIndex = 9;
            this.m_toolTip.SetToolTip(this.m_removeButton3, "Remove this filter criterion.");
            this.m_removeButton3.Click += new System.EventHandler(this.m_removeButton_Click);
            // 
            // m_removeButton2
            // 
            this.m_removeButton2.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_removeButton2.ImageNormal = global::analysis.operations.ui.Properties.Resources.remove_16;
            this.m_removeButton2.Location = new System.Drawing.Point(139, 3);
            this.m_removeButton2.Name = "m_removeButton2";
            this.m_removeButton2.OwnsImages = false;
            this.m_removeButton2.Size = new System.Drawing.Size(21, 21);
            this.m_removeButton2.TabIndex = 9;
            this.m_toolTip.SetToolTip(this.m_removeButton2, "Remove this filter criterion.");
            this.m_removeButton2.Click += new System.EventHandler(this.m_removeButton_Click);
            // 
            // m_featurePanel
            // 
            this.m_featurePanel.AutoSize = true;
            this.m_featurePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_featurePanel.ColumnCount = 5;
            this.m_featurePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_featurePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_featurePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_featurePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_featurePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_featurePanel.Controls.Add(this.m_ratioPanel, 0, 0);
            this.m_featurePanel.Controls.Add(this.m_featureComboBox, 1, 0);
            this.m_featurePanel.Controls.Add(this.m_denominatorComboBox, 1, 1);
            this.m_featurePanel.Controls.Add(this.m_removeButton1, 4, 0);
            this.m_featurePanel.Controls.Add(this.m_value2TextBox, 3, 2);
            this.m_featurePanel.Controls.Add(this.m_comparisonModeComboBox, 0, 2);
            this.m_featurePanel.Controls.Add(this.m_value1TextBox, 2, 2);
            this.m_featurePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_featurePanel.Location = new System.Drawing.Point(0, 0);
            this.m_featurePanel.Name = "m_featurePanel";
            this.m_featurePanel.Padding = new System.Windows.Forms.Padding(7, 0, 7, 0);
            this.m_featurePanel.RowCount = 3;
            this.m_featurePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_featurePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_featurePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_featurePanel.Size = new System.Drawing.Size(170, 80);
            this.m_featurePanel.TabIndex = 14;
            // 
            // m_tagsPanel
            // 
            this.m_tagsPanel.AutoSize = true;
            this.m_tagsPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tagsPanel.ColumnCount = 3;
            this.m_tagsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tagsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tagsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tagsPanel.Controls.Add(this.m_tagComboBox, 1, 0);
            this.m_tagsPanel.Controls.Add(this.m_tagContainsModeComboBox, 0, 0);
            this.m_tagsPanel.Controls.Add(this.m_removeButton2, 2, 0);
            this.m_tagsPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_tagsPanel.Location = new System.Drawing.Point(0, 80);
            this.m_tagsPanel.Name = "m_tagsPanel";
            this.m_tagsPanel.Padding = new System.Windows.Forms.Padding(7, 0, 7, 0);
            this.m_tagsPanel.RowCount = 1;
            this.m_tagsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tagsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_tagsPanel.Size = new System.Drawing.Size(170, 27);
            this.m_tagsPanel.TabIndex = 13;
            // 
            // m_typePanel
            // 
            this.m_typePanel.AutoSize = true;
            this.m_typePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_typePanel.ColumnCount = 3;
            this.m_typePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_typePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_typePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_typePanel.Controls.Add(typeLabel, 0, 0);
            this.m_typePanel.Controls.Add(this.m_typeComboBox, 1, 0);
            this.m_typePanel.Controls.Add(this.m_removeButton3, 2, 0);
            this.m_typePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_typePanel.Location = new System.Drawing.Point(0, 107);
            this.m_typePanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_typePanel.Name = "m_typePanel";
            this.m_typePanel.Padding = new System.Windows.Forms.Padding(4, 0, 7, 3);
            this.m_typePanel.RowCount = 1;
            this.m_typePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_typePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_typePanel.Size = new System.Drawing.Size(170, 27);
            this.m_typePanel.TabIndex = 13;
            // 
            // m_border
            // 
            this.m_border.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_border.Location = new System.Drawing.Point(0, 134);
            this.m_border.Name = "m_border";
            this.m_border.Size = new System.Drawing.Size(170, 7);
            this.m_border.TabIndex = 15;
            this.m_border.Paint += new System.Windows.Forms.PaintEventHandler(this.m_border_Paint);
            // 
            // FeatureFilterPartSettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_border);
            this.Controls.Add(this.m_typePanel);
            this.Controls.Add(this.m_tagsPanel);
            this.Controls.Add(this.m_featurePanel);
            this.MinimumSize = new System.Drawing.Size(170, 0);
            this.Name = "FeatureFilterPartSettingsControl";
            this.Size = new System.Drawing.Size(170, 141);
            this.m_ratioPanel.ResumeLayout(false);
            this.m_featurePanel.ResumeLayout(false);
            this.m_featurePanel.PerformLayout();
            this.m_tagsPanel.ResumeLayout(false);
            this.m_typePanel.ResumeLayout(false);
            this.m_typePanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
