namespace calnera.vision.ui.wpf.deprecated
{
	partial class FilePropertyView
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
			m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
			m_activeStateCheckBox = new System.Windows.Forms.CheckBox();
			m_lockButton = new System.Windows.Forms.Button();
			m_toolCheckBoxButton = new System.Windows.Forms.CheckBox();
			m_propertyLabel = new System.Windows.Forms.Label();
			m_propertyContent = new BrowserControls.FilenameTextBox();
			m_openFileDialogButton = new System.Windows.Forms.Button();
			m_layoutPanel.SuspendLayout();
			SuspendLayout();
			// 
			// m_layoutPanel
			// 
			m_layoutPanel.AutoSize = true;
			m_layoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			m_layoutPanel.ColumnCount = 7;
			m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 4F));
			m_layoutPanel.Controls.Add(m_openFileDialogButton, 3, 0);
			m_layoutPanel.Controls.Add(m_activeStateCheckBox, 0, 0);
			m_layoutPanel.Controls.Add(m_lockButton, 5, 0);
			m_layoutPanel.Controls.Add(m_toolCheckBoxButton, 4, 0);
			m_layoutPanel.Controls.Add(m_propertyLabel, 1, 0);
			m_layoutPanel.Controls.Add(m_propertyContent, 2, 0);
			m_layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			m_layoutPanel.Location = new System.Drawing.Point(0, 0);
			m_layoutPanel.Name = "m_layoutPanel";
			m_layoutPanel.RowCount = 1;
			m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
			m_layoutPanel.Size = new System.Drawing.Size(190, 27);
			m_layoutPanel.TabIndex = 0;
			// 
			// m_activeStateCheckBox
			// 
			m_activeStateCheckBox.AutoSize = true;
			m_activeStateCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
			m_activeStateCheckBox.Location = new System.Drawing.Point(3, 5);
			m_activeStateCheckBox.Margin = new System.Windows.Forms.Padding(3, 5, 0, 3);
			m_activeStateCheckBox.MaximumSize = new System.Drawing.Size(16, 0);
			m_activeStateCheckBox.Name = "m_activeStateCheckBox";
			m_activeStateCheckBox.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			m_activeStateCheckBox.Size = new System.Drawing.Size(16, 19);
			m_activeStateCheckBox.TabIndex = 0;
			m_activeStateCheckBox.UseVisualStyleBackColor = true;
			// 
			// m_lockButton
			// 
			m_lockButton.Dock = System.Windows.Forms.DockStyle.Fill;
			m_lockButton.Image = calnera.analysis.ui.Properties.Resources.Link;
			m_lockButton.Location = new System.Drawing.Point(162, 2);
			m_lockButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
			m_lockButton.MaximumSize = new System.Drawing.Size(22, 22);
			m_lockButton.MinimumSize = new System.Drawing.Size(22, 22);
			m_lockButton.Name = "m_lockButton";
			m_lockButton.Size = new System.Drawing.Size(22, 22);
			m_lockButton.TabIndex = 4;
			m_lockButton.UseVisualStyleBackColor = true;
			m_lockButton.Visible = false;
			// 
			// m_toolCheckBoxButton
			// 
			m_toolCheckBoxButton.Appearance = System.Windows.Forms.Appearance.Button;
			m_toolCheckBoxButton.AutoSize = true;
			m_toolCheckBoxButton.Dock = System.Windows.Forms.DockStyle.Fill;
			m_toolCheckBoxButton.Image = calnera.analysis.ui.Properties.Resources.intensity_tool_icon_16;
			m_toolCheckBoxButton.Location = new System.Drawing.Point(138, 2);
			m_toolCheckBoxButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
			m_toolCheckBoxButton.MaximumSize = new System.Drawing.Size(22, 22);
			m_toolCheckBoxButton.MinimumSize = new System.Drawing.Size(22, 22);
			m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
			m_toolCheckBoxButton.Size = new System.Drawing.Size(22, 22);
			m_toolCheckBoxButton.TabIndex = 3;
			m_toolCheckBoxButton.UseVisualStyleBackColor = true;
			// 
			// m_propertyLabel
			// 
			m_propertyLabel.AutoSize = true;
			m_propertyLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			m_propertyLabel.Location = new System.Drawing.Point(22, 0);
			m_propertyLabel.Name = "m_propertyLabel";
			m_propertyLabel.Size = new System.Drawing.Size(75, 26);
			m_propertyLabel.TabIndex = 1;
			m_propertyLabel.Text = "Property Label";
			m_propertyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_propertyContent
			// 
			m_propertyContent.AcceptsReturn = true;
			m_propertyContent.Dock = System.Windows.Forms.DockStyle.Fill;
			m_propertyContent.Location = new System.Drawing.Point(103, 3);
			m_propertyContent.Name = "m_propertyContent";
			m_propertyContent.Size = new System.Drawing.Size(100, 20);
			m_propertyContent.TabIndex = 2;
			m_propertyContent.Text = "path";
			m_propertyContent.FilenameChanged += m_propertyContent_FilenameChanged;
			// 
			// m_openFileDialogButton
			// 
			m_openFileDialogButton.AutoSize = true;
			m_openFileDialogButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			m_openFileDialogButton.Dock = System.Windows.Forms.DockStyle.Fill;
			m_openFileDialogButton.Location = new System.Drawing.Point(110, 2);
			m_openFileDialogButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
			m_openFileDialogButton.MaximumSize = new System.Drawing.Size(0, 22);
			m_openFileDialogButton.MinimumSize = new System.Drawing.Size(0, 22);
			m_openFileDialogButton.Name = "m_openFileDialogButton";
			m_openFileDialogButton.Size = new System.Drawing.Size(26, 22);
			m_openFileDialogButton.TabIndex = 5;
			m_openFileDialogButton.Text = "...";
			m_openFileDialogButton.UseVisualStyleBackColor = true;
			m_openFileDialogButton.Click += m_openFileDialogButton_Click;
			// 
			// FilePropertyView
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			AutoSize = true;
			AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			Controls.Add(m_layoutPanel);
			Name = "FilePropertyView";
			Size = new System.Drawing.Size(190, 26);
			m_layoutPanel.ResumeLayout(false);
			m_layoutPanel.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel m_layoutPanel;
		private System.Windows.Forms.Label m_propertyLabel;
		private BrowserControls.FilenameTextBox m_propertyContent;
		private System.Windows.Forms.CheckBox m_toolCheckBoxButton;
		private System.Windows.Forms.Button m_lockButton;
		private System.Windows.Forms.CheckBox m_activeStateCheckBox;
		private System.Windows.Forms.Button m_openFileDialogButton;
	}
}
