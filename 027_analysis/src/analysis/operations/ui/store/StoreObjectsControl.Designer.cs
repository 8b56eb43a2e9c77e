namespace analysis.operations.ui.store
{
	partial class StoreObjectsControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox m_namePatternTextBox;
		private System.Windows.Forms.Label m_patternLabel;
		private System.Windows.Forms.ColorDialog m_colorDialog;
		private System.Windows.Forms.ToolTip m_toolTip;
		private BrowserControls.ImageButton imageButton1;
		private System.Windows.Forms.ToolTip m_longTooltip;
		private System.Windows.Forms.Button m_deleteTagsButton;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox m_deleteTagsTextBox;
		private System.Windows.Forms.TextBox m_addTagsTextBox;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button m_addTagsButton;
		private System.Windows.Forms.TextBox m_tagPatternTextBox;
		private System.Windows.Forms.Label label5;
		private BrowserControls.ImageButton imageButton2;
		private System.Windows.Forms.CheckBox m_keepOnUndoCheckBox;
		private System.Windows.Forms.CheckBox m_preserveAllTags;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.TableLayoutPanel m_detailPanel;
		private System.Windows.Forms.Panel patternPanel;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.TreeView m_inputListBox;
		private System.Windows.Forms.CheckBox m_allInputsCheckBox;
		private System.Windows.Forms.CheckBox m_meshSegments;

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StoreObjectsControl));
			this.m_namePatternTextBox = new System.Windows.Forms.TextBox();
			this.m_patternLabel = new System.Windows.Forms.Label();
			this.m_colorDialog = new System.Windows.Forms.ColorDialog();
			this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.m_tagPatternTextBox = new System.Windows.Forms.TextBox();
			this.m_longTooltip = new System.Windows.Forms.ToolTip(this.components);
			this.m_deleteTagsButton = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.m_deleteTagsTextBox = new System.Windows.Forms.TextBox();
			this.m_addTagsTextBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.m_addTagsButton = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.m_preserveAllTags = new System.Windows.Forms.CheckBox();
			this.m_keepOnUndoCheckBox = new System.Windows.Forms.CheckBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.m_allInputsCheckBox = new System.Windows.Forms.CheckBox();
			this.m_inputListBox = new System.Windows.Forms.TreeView();
			this.m_detailPanel = new System.Windows.Forms.TableLayoutPanel();
			this.patternPanel = new System.Windows.Forms.Panel();
			this.imageButton1 = new BrowserControls.ImageButton();
			this.panel2 = new System.Windows.Forms.Panel();
			this.imageButton2 = new BrowserControls.ImageButton();
			this.m_meshSegments = new System.Windows.Forms.CheckBox();
			this.tableLayoutPanel1.SuspendLayout();
			this.m_detailPanel.SuspendLayout();
			this.patternPanel.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_namePatternTextBox
			// 
			this.m_detailPanel.SetColumnSpan(this.m_namePatternTextBox, 2);
			this.m_namePatternTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_namePatternTextBox.Location = new System.Drawing.Point(124, 5);
			this.m_namePatternTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.m_namePatternTextBox.Name = "m_namePatternTextBox";
			this.m_namePatternTextBox.Size = new System.Drawing.Size(143, 23);
			this.m_namePatternTextBox.TabIndex = 1;
			this.m_namePatternTextBox.Text = "test";
			this.m_toolTip.SetToolTip(this.m_namePatternTextBox, resources.GetString("m_namePatternTextBox.ToolTip"));
			this.m_namePatternTextBox.TextChanged += new System.EventHandler(this.OnPatternTextChanged);
			// 
			// m_patternLabel
			// 
			this.m_patternLabel.AutoSize = true;
			this.m_patternLabel.Location = new System.Drawing.Point(-4, 8);
			this.m_patternLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.m_patternLabel.Name = "m_patternLabel";
			this.m_patternLabel.Size = new System.Drawing.Size(94, 15);
			this.m_patternLabel.TabIndex = 0;
			this.m_patternLabel.Text = "Rename pattern:";
			this.m_patternLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_tagPatternTextBox
			// 
			this.m_tagPatternTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.m_detailPanel.SetColumnSpan(this.m_tagPatternTextBox, 2);
			this.m_tagPatternTextBox.Location = new System.Drawing.Point(124, 133);
			this.m_tagPatternTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.m_tagPatternTextBox.Name = "m_tagPatternTextBox";
			this.m_tagPatternTextBox.Size = new System.Drawing.Size(143, 23);
			this.m_tagPatternTextBox.TabIndex = 10;
			this.m_tagPatternTextBox.Text = "test";
			this.m_toolTip.SetToolTip(this.m_tagPatternTextBox, resources.GetString("m_tagPatternTextBox.ToolTip"));
			this.m_tagPatternTextBox.TextChanged += new System.EventHandler(this.m_tagPatternTextBox_TextChanged);
			// 
			// m_longTooltip
			// 
			this.m_longTooltip.AutoPopDelay = 6000;
			this.m_longTooltip.InitialDelay = 500;
			this.m_longTooltip.ReshowDelay = 100;
			// 
			// m_deleteTagsButton
			// 
			this.m_deleteTagsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.m_deleteTagsButton.Location = new System.Drawing.Point(239, 65);
			this.m_deleteTagsButton.Margin = new System.Windows.Forms.Padding(0, 3, 2, 3);
			this.m_deleteTagsButton.Name = "m_deleteTagsButton";
			this.m_deleteTagsButton.Size = new System.Drawing.Size(30, 25);
			this.m_deleteTagsButton.TabIndex = 5;
			this.m_deleteTagsButton.Text = "...";
			this.m_deleteTagsButton.UseVisualStyleBackColor = true;
			this.m_deleteTagsButton.Click += new System.EventHandler(this.m_deleteTagsButton_Click);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label3.Location = new System.Drawing.Point(0, 62);
			this.label3.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(116, 33);
			this.label3.TabIndex = 3;
			this.label3.Text = "Remove tags:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_deleteTagsTextBox
			// 
			this.m_deleteTagsTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_deleteTagsTextBox.Location = new System.Drawing.Point(124, 67);
			this.m_deleteTagsTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.m_deleteTagsTextBox.Name = "m_deleteTagsTextBox";
			this.m_deleteTagsTextBox.Size = new System.Drawing.Size(111, 23);
			this.m_deleteTagsTextBox.TabIndex = 4;
			this.m_deleteTagsTextBox.Text = "test";
			this.m_deleteTagsTextBox.TextChanged += new System.EventHandler(this.m_deleteTagsTextBox_TextChanged);
			// 
			// m_addTagsTextBox
			// 
			this.m_addTagsTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.m_addTagsTextBox.Location = new System.Drawing.Point(124, 100);
			this.m_addTagsTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.m_addTagsTextBox.Name = "m_addTagsTextBox";
			this.m_addTagsTextBox.Size = new System.Drawing.Size(111, 23);
			this.m_addTagsTextBox.TabIndex = 7;
			this.m_addTagsTextBox.Text = "test";
			this.m_addTagsTextBox.TextChanged += new System.EventHandler(this.m_addTagsTextBox_TextChanged);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label4.Location = new System.Drawing.Point(0, 95);
			this.label4.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(116, 33);
			this.label4.TabIndex = 6;
			this.label4.Text = "Add tags:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_addTagsButton
			// 
			this.m_addTagsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.m_addTagsButton.Location = new System.Drawing.Point(239, 98);
			this.m_addTagsButton.Margin = new System.Windows.Forms.Padding(0, 3, 2, 3);
			this.m_addTagsButton.Name = "m_addTagsButton";
			this.m_addTagsButton.Size = new System.Drawing.Size(30, 25);
			this.m_addTagsButton.TabIndex = 8;
			this.m_addTagsButton.Text = "...";
			this.m_addTagsButton.UseVisualStyleBackColor = true;
			this.m_addTagsButton.Click += new System.EventHandler(this.m_addTagsButton_Click);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(-4, 8);
			this.label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(78, 15);
			this.label5.TabIndex = 9;
			this.label5.Text = "Rename tags:";
			// 
			// m_preserveAllTags
			// 
			this.m_preserveAllTags.AutoSize = true;
			this.m_detailPanel.SetColumnSpan(this.m_preserveAllTags, 3);
			this.m_preserveAllTags.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_preserveAllTags.Location = new System.Drawing.Point(4, 38);
			this.m_preserveAllTags.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.m_preserveAllTags.Name = "m_preserveAllTags";
			this.m_preserveAllTags.Size = new System.Drawing.Size(263, 19);
			this.m_preserveAllTags.TabIndex = 13;
			this.m_preserveAllTags.Text = "Preserve all tags";
			this.m_preserveAllTags.UseVisualStyleBackColor = true;
			this.m_preserveAllTags.CheckedChanged += new System.EventHandler(this.m_preserveAllTags_CheckedChanged);
			// 
			// m_keepOnUndoCheckBox
			// 
			this.m_keepOnUndoCheckBox.AutoSize = true;
			this.m_detailPanel.SetColumnSpan(this.m_keepOnUndoCheckBox, 3);
			this.m_keepOnUndoCheckBox.Location = new System.Drawing.Point(4, 193);
			this.m_keepOnUndoCheckBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 3);
			this.m_keepOnUndoCheckBox.Name = "m_keepOnUndoCheckBox";
			this.m_keepOnUndoCheckBox.Size = new System.Drawing.Size(177, 19);
			this.m_keepOnUndoCheckBox.TabIndex = 12;
			this.m_keepOnUndoCheckBox.Text = "Keep stored objects on undo";
			this.m_keepOnUndoCheckBox.UseVisualStyleBackColor = true;
			this.m_keepOnUndoCheckBox.CheckedChanged += new System.EventHandler(this.m_keepOnUndoCheckBox_CheckedChanged);
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.m_allInputsCheckBox, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.m_inputListBox, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.m_detailPanel, 0, 2);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 3;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(287, 353);
			this.tableLayoutPanel1.TabIndex = 14;
			// 
			// m_allInputsCheckBox
			// 
			this.m_allInputsCheckBox.AutoSize = true;
			this.m_allInputsCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_allInputsCheckBox.Location = new System.Drawing.Point(12, 3);
			this.m_allInputsCheckBox.Margin = new System.Windows.Forms.Padding(12, 3, 4, 0);
			this.m_allInputsCheckBox.Name = "m_allInputsCheckBox";
			this.m_allInputsCheckBox.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
			this.m_allInputsCheckBox.Size = new System.Drawing.Size(271, 19);
			this.m_allInputsCheckBox.TabIndex = 16;
			this.m_allInputsCheckBox.Text = "Store all inputs:";
			this.m_allInputsCheckBox.UseVisualStyleBackColor = true;
			this.m_allInputsCheckBox.CheckedChanged += new System.EventHandler(this.m_allInputsCheckBox_CheckedChanged);
			// 
			// m_inputListBox
			// 
			this.m_inputListBox.CheckBoxes = true;
			this.m_inputListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_inputListBox.Location = new System.Drawing.Point(12, 23);
			this.m_inputListBox.Margin = new System.Windows.Forms.Padding(12, 1, 12, 5);
			this.m_inputListBox.Name = "m_inputListBox";
			this.m_inputListBox.Size = new System.Drawing.Size(263, 110);
			this.m_inputListBox.TabIndex = 15;
			this.m_inputListBox.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.m_inputListBox_AfterCheck);
			this.m_inputListBox.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.m_inputListBox_AfterCollapse);
			this.m_inputListBox.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.m_inputListBox_AfterExpand);
			// 
			// m_detailPanel
			// 
			this.m_detailPanel.AutoSize = true;
			this.m_detailPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_detailPanel.ColumnCount = 3;
			this.m_detailPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_detailPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.m_detailPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_detailPanel.Controls.Add(this.patternPanel, 0, 0);
			this.m_detailPanel.Controls.Add(this.m_tagPatternTextBox, 1, 4);
			this.m_detailPanel.Controls.Add(this.m_addTagsTextBox, 1, 3);
			this.m_detailPanel.Controls.Add(this.m_preserveAllTags, 0, 1);
			this.m_detailPanel.Controls.Add(this.m_deleteTagsTextBox, 1, 2);
			this.m_detailPanel.Controls.Add(this.m_addTagsButton, 2, 3);
			this.m_detailPanel.Controls.Add(this.m_namePatternTextBox, 1, 0);
			this.m_detailPanel.Controls.Add(this.m_deleteTagsButton, 2, 2);
			this.m_detailPanel.Controls.Add(this.label3, 0, 2);
			this.m_detailPanel.Controls.Add(this.label4, 0, 3);
			this.m_detailPanel.Controls.Add(this.panel2, 0, 4);
			this.m_detailPanel.Controls.Add(this.m_meshSegments, 0, 5);
			this.m_detailPanel.Controls.Add(this.m_keepOnUndoCheckBox, 0, 6);
			this.m_detailPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_detailPanel.Location = new System.Drawing.Point(8, 138);
			this.m_detailPanel.Margin = new System.Windows.Forms.Padding(8, 0, 8, 0);
			this.m_detailPanel.Name = "m_detailPanel";
			this.m_detailPanel.RowCount = 7;
			this.m_detailPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_detailPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_detailPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_detailPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_detailPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_detailPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_detailPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_detailPanel.Size = new System.Drawing.Size(271, 215);
			this.m_detailPanel.TabIndex = 14;
			// 
			// patternPanel
			// 
			this.patternPanel.AutoSize = true;
			this.patternPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.patternPanel.Controls.Add(this.imageButton1);
			this.patternPanel.Controls.Add(this.m_patternLabel);
			this.patternPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.patternPanel.Location = new System.Drawing.Point(4, 0);
			this.patternPanel.Margin = new System.Windows.Forms.Padding(4, 0, 0, 0);
			this.patternPanel.Name = "patternPanel";
			this.patternPanel.Size = new System.Drawing.Size(116, 33);
			this.patternPanel.TabIndex = 3;
			// 
			// imageButton1
			// 
			this.imageButton1.ImageNormal = global::analysis.operations.ui.Properties.Resources.Help_12x12;
			this.imageButton1.Location = new System.Drawing.Point(93, 7);
			this.imageButton1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.imageButton1.Name = "imageButton1";
			this.imageButton1.OwnsImages = false;
			this.imageButton1.Size = new System.Drawing.Size(19, 18);
			this.imageButton1.TabIndex = 2;
			this.imageButton1.Text = "imageButton1";
			this.imageButton1.Click += new System.EventHandler(this.OnPatterHelpClick);
			// 
			// panel2
			// 
			this.panel2.AutoSize = true;
			this.panel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.panel2.Controls.Add(this.imageButton2);
			this.panel2.Controls.Add(this.label5);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(4, 128);
			this.panel2.Margin = new System.Windows.Forms.Padding(4, 0, 0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(116, 33);
			this.panel2.TabIndex = 14;
			// 
			// imageButton2
			// 
			this.imageButton2.ImageNormal = global::analysis.operations.ui.Properties.Resources.Help_12x12;
			this.imageButton2.Location = new System.Drawing.Point(78, 7);
			this.imageButton2.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.imageButton2.Name = "imageButton2";
			this.imageButton2.OwnsImages = false;
			this.imageButton2.Size = new System.Drawing.Size(19, 18);
			this.imageButton2.TabIndex = 11;
			this.imageButton2.Text = "imageButton2";
			this.imageButton2.Click += new System.EventHandler(this.OnTagPatternHelpClick);
			// 
			// m_meshSegments
			// 
			this.m_meshSegments.AutoSize = true;
			this.m_detailPanel.SetColumnSpan(this.m_meshSegments, 3);
			this.m_meshSegments.Location = new System.Drawing.Point(4, 166);
			this.m_meshSegments.Margin = new System.Windows.Forms.Padding(4, 5, 4, 3);
			this.m_meshSegments.Name = "m_meshSegments";
			this.m_meshSegments.Size = new System.Drawing.Size(223, 19);
			this.m_meshSegments.TabIndex = 15;
			this.m_meshSegments.Text = "Precalulate surfaces for the 4D Viewer";
			this.m_meshSegments.UseVisualStyleBackColor = true;
			this.m_meshSegments.CheckedChanged += new System.EventHandler(this.m_meshSegments_CheckedChanged);
			// 
			// StoreObjectsControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.MinimumSize = new System.Drawing.Size(233, 23);
			this.Name = "StoreObjectsControl";
			this.Size = new System.Drawing.Size(287, 353);
			this.ParentChanged += new System.EventHandler(this.StoreAnnotationsControl_ParentChanged);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.m_detailPanel.ResumeLayout(false);
			this.m_detailPanel.PerformLayout();
			this.patternPanel.ResumeLayout(false);
			this.patternPanel.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
