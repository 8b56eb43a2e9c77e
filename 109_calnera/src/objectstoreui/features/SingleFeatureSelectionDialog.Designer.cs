namespace calnera.objectstoreui.features
{
    partial class SingleFeatureSelectionDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private SingleFeatureTreeView m_treeView;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.ToolStripButton m_modeCategory;
        private System.Windows.Forms.ToolStripButton m_modeObjectType;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripDropDownButton m_showButton;
        private System.Windows.Forms.TableLayoutPanel textPanel;
        private System.Windows.Forms.Label filterIcon;
        private BrowserControls.ClearTextBox m_filterText;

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
            m_treeView = new SingleFeatureTreeView();
            m_okButton = new System.Windows.Forms.Button();
            m_modeCategory = new System.Windows.Forms.ToolStripButton();
            m_modeObjectType = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            m_showButton = new System.Windows.Forms.ToolStripDropDownButton();
            textPanel = new System.Windows.Forms.TableLayoutPanel();
            filterIcon = new System.Windows.Forms.Label();
            m_filterText = new BrowserControls.ClearTextBox();
            BrowserControls.DialogButtonPanel buttons = new BrowserControls.DialogButtonPanel();
            System.Windows.Forms.Button cancelButton = new System.Windows.Forms.Button();
            BrowserControls.PlainColorToolStrip toolstrip = new BrowserControls.PlainColorToolStrip();
            System.Windows.Forms.ToolStripLabel groupBy = new System.Windows.Forms.ToolStripLabel();
            buttons.SuspendLayout();
            toolstrip.SuspendLayout();
            textPanel.SuspendLayout();
            SuspendLayout();
            // 
            // m_treeView
            // 
            m_treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            m_treeView.Location = new System.Drawing.Point(0, 47);
            m_treeView.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            m_treeView.Name = "m_treeView";
            m_treeView.Size = new System.Drawing.Size(384, 477);
            m_treeView.TabIndex = 1;
            m_treeView.FeatureSelectionChanged += m_treeView_FeatureSelectionChanged;
            // 
            // buttons
            // 
            buttons.BorderStyle = BrowserControls.DialogButtonPanel.DialogButtonPanelBorderStyle.None;
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(m_okButton);
            buttons.Location = new System.Drawing.Point(0, 524);
            buttons.Name = "buttons";
            buttons.Padding = new System.Windows.Forms.Padding(0);
            buttons.Size = new System.Drawing.Size(384, 37);
            buttons.TabIndex = 2;
            // 
            // cancelButton
            // 
            cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(301, 6);
            cancelButton.Margin = new System.Windows.Forms.Padding(8, 6, 8, 8);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 1;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // m_okButton
            // 
            m_okButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            m_okButton.Location = new System.Drawing.Point(218, 6);
            m_okButton.Margin = new System.Windows.Forms.Padding(8, 6, 8, 8);
            m_okButton.Name = "m_okButton";
            m_okButton.Size = new System.Drawing.Size(75, 23);
            m_okButton.TabIndex = 0;
            m_okButton.Text = "OK";
            m_okButton.UseVisualStyleBackColor = true;
            // 
            // toolstrip
            // 
            toolstrip.BackColor = System.Drawing.Color.FromArgb(207, 214, 229);
            toolstrip.CanOverflow = false;
            toolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            toolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { groupBy, m_modeCategory, m_modeObjectType, toolStripSeparator1, m_showButton });
            toolstrip.Location = new System.Drawing.Point(0, 0);
            toolstrip.Name = "toolstrip";
            toolstrip.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            toolstrip.Size = new System.Drawing.Size(384, 25);
            toolstrip.TabIndex = 4;
            // 
            // groupBy
            // 
            groupBy.Name = "groupBy";
            groupBy.Size = new System.Drawing.Size(59, 22);
            groupBy.Text = "Group by:";
            // 
            // m_modeCategory
            // 
            m_modeCategory.Checked = true;
            m_modeCategory.CheckState = System.Windows.Forms.CheckState.Checked;
            m_modeCategory.Name = "m_modeCategory";
            m_modeCategory.Size = new System.Drawing.Size(59, 22);
            m_modeCategory.Text = "Category";
            m_modeCategory.Click += m_modeCategory_Click;
            // 
            // m_modeObjectType
            // 
            m_modeObjectType.Name = "m_modeObjectType";
            m_modeObjectType.Size = new System.Drawing.Size(35, 22);
            m_modeObjectType.Text = "Type";
            m_modeObjectType.Click += m_modeObjectType_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // m_showButton
            // 
            m_showButton.Name = "m_showButton";
            m_showButton.Size = new System.Drawing.Size(49, 22);
            m_showButton.Text = "Show";
            // 
            // textPanel
            // 
            textPanel.AutoSize = true;
            textPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            textPanel.BackColor = System.Drawing.Color.FromArgb(207, 214, 229);
            textPanel.ColumnCount = 2;
            textPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            textPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            textPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            textPanel.Controls.Add(filterIcon, 0, 0);
            textPanel.Controls.Add(m_filterText, 1, 0);
            textPanel.Dock = System.Windows.Forms.DockStyle.Top;
            textPanel.Location = new System.Drawing.Point(0, 25);
            textPanel.Name = "textPanel";
            textPanel.RowCount = 1;
            textPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            textPanel.Size = new System.Drawing.Size(384, 22);
            textPanel.TabIndex = 8;
            // 
            // filterIcon
            // 
            filterIcon.Anchor = System.Windows.Forms.AnchorStyles.Left;
            filterIcon.Image = Resources.Search_16xMD;
            filterIcon.Location = new System.Drawing.Point(3, 3);
            filterIcon.Name = "filterIcon";
            filterIcon.Size = new System.Drawing.Size(16, 16);
            filterIcon.TabIndex = 1;
            // 
            // m_filterText
            // 
            m_filterText.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            m_filterText.Location = new System.Drawing.Point(22, 0);
            m_filterText.Margin = new System.Windows.Forms.Padding(0, 0, 2, 2);
            m_filterText.Name = "m_filterText";
            m_filterText.Size = new System.Drawing.Size(360, 20);
            m_filterText.TabIndex = 0;
            m_filterText.TextChanged += m_filterText_TextChanged;
            // 
            // SingleFeatureSelectionDialog
            // 
            AcceptButton = m_okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new System.Drawing.Size(384, 561);
            Controls.Add(m_treeView);
            Controls.Add(textPanel);
            Controls.Add(toolstrip);
            Controls.Add(buttons);
            MinimumSize = new System.Drawing.Size(300, 400);
            Name = "SingleFeatureSelectionDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "Select Feature";
            buttons.ResumeLayout(false);
            toolstrip.ResumeLayout(false);
            toolstrip.PerformLayout();
            textPanel.ResumeLayout(false);
            textPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
