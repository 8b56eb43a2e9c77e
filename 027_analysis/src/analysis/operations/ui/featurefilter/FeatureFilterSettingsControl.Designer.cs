namespace analysis.operations.ui.featurefilter
{
	partial class FeatureFilterSettingsControl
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
			System.Windows.Forms.TableLayoutPanel addButtonPanel;
			this.m_addButtonToolstrip = new BrowserControls.SmallToolStrip();
			System.Windows.Forms.ToolStripDropDownButton m_addDropDownButton;
			System.Windows.Forms.ToolStripMenuItem m_addSimpleFilterDropDownMenuItem;
			System.Windows.Forms.ToolStripMenuItem m_addRatioFilterDropDownMenuItem;
			System.Windows.Forms.ToolStripMenuItem m_addTagFilterDropDownMenuItem;
			this.m_criteriaToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.m_uiToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.m_partsPanel = new System.Windows.Forms.Panel();
			this.m_inputPanel = new System.Windows.Forms.Panel();
			this.m_inputs = new calnera.analysisui.settings.InputSelectionControl();
			this.m_inputLabel = new System.Windows.Forms.Label();
			addButtonPanel = new System.Windows.Forms.TableLayoutPanel();
			m_addDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
			m_addSimpleFilterDropDownMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			m_addRatioFilterDropDownMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			m_addTagFilterDropDownMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			addButtonPanel.SuspendLayout();
			this.m_addButtonToolstrip.SuspendLayout();
			this.m_inputPanel.SuspendLayout();
			this.SuspendLayout();
			//
			// addButtonPanel
			//
			addButtonPanel.AutoSize = true;
			addButtonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			addButtonPanel.Controls.Add(this.m_addButtonToolstrip);
			addButtonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			addButtonPanel.Location = new System.Drawing.Point(0, 74);
			addButtonPanel.MinimumSize = new System.Drawing.Size(100, 21);
			addButtonPanel.Name = "addButtonPanel";
			addButtonPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 33F));
			addButtonPanel.Size = new System.Drawing.Size(196, 33);
			addButtonPanel.TabIndex = 4;
			//
			// m_addButtonToolstrip
			//
			this.m_addButtonToolstrip.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.m_addButtonToolstrip.Dock = System.Windows.Forms.DockStyle.None;
			this.m_addButtonToolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.m_addButtonToolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				m_addDropDownButton});
			this.m_addButtonToolstrip.Location = new System.Drawing.Point(37, 10);
			this.m_addButtonToolstrip.MinimumSize = new System.Drawing.Size(0, 23);
			this.m_addButtonToolstrip.Name = "m_addButtonToolstrip";
			this.m_addButtonToolstrip.Padding = new System.Windows.Forms.Padding(1);
			this.m_addButtonToolstrip.Size = new System.Drawing.Size(122, 23);
			this.m_addButtonToolstrip.TabIndex = 6;
			//
			// m_addDropDownButton
			//
			m_addDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				m_addSimpleFilterDropDownMenuItem,
				m_addRatioFilterDropDownMenuItem,
				m_addTagFilterDropDownMenuItem});
			m_addDropDownButton.Image = global::analysis.operations.ui.Properties.Resources.add_16;
			m_addDropDownButton.Margin = new System.Windows.Forms.Padding(0);
			m_addDropDownButton.Name = "addMenu";
			m_addDropDownButton.Size = new System.Drawing.Size(87, 21);
			m_addDropDownButton.Text = "Add Filter";
			//
			// m_addSimpleFilterDropDownMenuItem
			//
			m_addSimpleFilterDropDownMenuItem.Name = "addSimpleFilter";
			m_addSimpleFilterDropDownMenuItem.Size = new System.Drawing.Size(180, 22);
			m_addSimpleFilterDropDownMenuItem.Text = "Simple Filter";
			m_addSimpleFilterDropDownMenuItem.Click += m_addFilterButton_Click;
			//
			// m_addRatioFilterDropDownMenuItem
			//
			m_addRatioFilterDropDownMenuItem.Name = "addRatioFilter";
			m_addRatioFilterDropDownMenuItem.Size = new System.Drawing.Size(180, 22);
			m_addRatioFilterDropDownMenuItem.Text = "Ratio Filter";
			m_addRatioFilterDropDownMenuItem.Click += m_addRatioButton_Click;
			//
			// m_addTagFilterDropDownMenuItem
			//
			m_addTagFilterDropDownMenuItem.Name = "addTagFilter";
			m_addTagFilterDropDownMenuItem.Size = new System.Drawing.Size(180, 22);
			m_addTagFilterDropDownMenuItem.Text = "Tag Filter";
			m_addTagFilterDropDownMenuItem.Click += m_addTagsButton_Click;
			//
			// m_partsPanel
			//
			this.m_partsPanel.AutoSize = true;
			this.m_partsPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_partsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_partsPanel.Location = new System.Drawing.Point(0, 50);
			this.m_partsPanel.MinimumSize = new System.Drawing.Size(0, 24);
			this.m_partsPanel.Name = "m_partsPanel";
			this.m_partsPanel.Size = new System.Drawing.Size(196, 24);
			this.m_partsPanel.TabIndex = 5;
			//
			// m_inputPanel
			//
			this.m_inputPanel.AutoSize = true;
			this.m_inputPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_inputPanel.Controls.Add(this.m_inputs);
			this.m_inputPanel.Controls.Add(this.m_inputLabel);
			this.m_inputPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_inputPanel.Location = new System.Drawing.Point(0, 0);
			this.m_inputPanel.MinimumSize = new System.Drawing.Size(0, 24);
			this.m_inputPanel.Name = "m_inputPanel";
			this.m_inputPanel.Size = new System.Drawing.Size(196, 50);
			this.m_inputPanel.TabIndex = 6;
			//
			// m_inputs
			//
			this.m_inputs.AutoSize = true;
			this.m_inputs.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_inputs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_inputs.Location = new System.Drawing.Point(67, 0);
			this.m_inputs.MinimumSize = new System.Drawing.Size(100, 0);
			this.m_inputs.Name = "m_inputs";
			this.m_inputs.Padding = new System.Windows.Forms.Padding(0, 0, 10, 5);
			this.m_inputs.Size = new System.Drawing.Size(129, 50);
			this.m_inputs.TabIndex = 1;
			//
			// m_inputLabel
			//
			this.m_inputLabel.Dock = System.Windows.Forms.DockStyle.Left;
			this.m_inputLabel.Location = new System.Drawing.Point(0, 0);
			this.m_inputLabel.Name = "m_inputLabel";
			this.m_inputLabel.Padding = new System.Windows.Forms.Padding(7, 6, 0, 0);
			this.m_inputLabel.Size = new System.Drawing.Size(67, 50);
			this.m_inputLabel.TabIndex = 0;
			this.m_inputLabel.Text = "Input:";
			//
			// FeatureFilterSettingsControl
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.m_partsPanel);
			this.Controls.Add(this.m_inputPanel);
			this.Controls.Add(addButtonPanel);
			this.MinimumSize = new System.Drawing.Size(196, 0);
			this.Name = "FeatureFilterSettingsControl";
			this.Size = new System.Drawing.Size(196, 107);
			addButtonPanel.ResumeLayout(false);
			addButtonPanel.PerformLayout();
			this.m_addButtonToolstrip.ResumeLayout(false);
			this.m_addButtonToolstrip.PerformLayout();
			this.m_inputPanel.ResumeLayout(false);
			this.m_inputPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.ToolTip m_criteriaToolTip;
		private System.Windows.Forms.ToolTip m_uiToolTip;
		private System.Windows.Forms.Panel m_partsPanel;
		private BrowserControls.SmallToolStrip m_addButtonToolstrip;
		private System.Windows.Forms.Panel m_inputPanel;
		private System.Windows.Forms.Label m_inputLabel;
		private calnera.analysisui.settings.InputSelectionControl m_inputs;
	}
}
