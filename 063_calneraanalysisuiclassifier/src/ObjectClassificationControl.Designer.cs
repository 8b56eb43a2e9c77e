namespace calnera.analysis.ui.classifier
{
    partial class ObjectClassificationControl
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

        private void InitializeComponent()
        {
            this.OperatorTableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.InputSelection = new calnera.analysisui.settings.InputSelectionControl();
            this.InputLabel = new System.Windows.Forms.Label();
            this.TrainingLabel = new System.Windows.Forms.Label();
            this.InfoLabel = new System.Windows.Forms.Label();
            this.TrainingName = new System.Windows.Forms.Label();
            this.RefreshButtonContainer = new BrowserControls.BrowserToolStrip();
            this.RefreshButton = new System.Windows.Forms.ToolStripButton();
            this.StartTableLayyout = new System.Windows.Forms.TableLayoutPanel();
            this.m_trainingCreateNewButton = new System.Windows.Forms.Button();
            this.m_openButton = new BrowserControls.PaletteSettingsToolStrip();
            this.OperatorTableLayout.SuspendLayout();
            this.RefreshButtonContainer.SuspendLayout();
            this.StartTableLayyout.SuspendLayout();
            this.SuspendLayout();
            // 
            // OperatorTableLayout
            // 
            this.OperatorTableLayout.AutoSize = true;
            this.OperatorTableLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.OperatorTableLayout.ColumnCount = 3;
            this.OperatorTableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.OperatorTableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.OperatorTableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.OperatorTableLayout.Controls.Add(this.InputSelection, 1, 0);
            this.OperatorTableLayout.Controls.Add(this.InputLabel, 0, 0);
            this.OperatorTableLayout.Controls.Add(this.TrainingLabel, 0, 1);
            this.OperatorTableLayout.Controls.Add(this.InfoLabel, 1, 2);
            this.OperatorTableLayout.Controls.Add(this.TrainingName, 1, 1);
            this.OperatorTableLayout.Controls.Add(this.RefreshButtonContainer, 2, 1);
            this.OperatorTableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.OperatorTableLayout.Location = new System.Drawing.Point(0, 0);
            this.OperatorTableLayout.Name = "OperatorTableLayout";
            this.OperatorTableLayout.RowCount = 4;
            this.OperatorTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.OperatorTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.OperatorTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.OperatorTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.OperatorTableLayout.Size = new System.Drawing.Size(367, 111);
            this.OperatorTableLayout.TabIndex = 3;
            // 
            // InputSelection
            // 
            this.InputSelection.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.InputSelection.AutoSize = true;
            this.InputSelection.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.OperatorTableLayout.SetColumnSpan(this.InputSelection, 2);
            this.InputSelection.Location = new System.Drawing.Point(61, 3);
            this.InputSelection.MinimumSize = new System.Drawing.Size(100, 0);
            this.InputSelection.Name = "InputSelection";
            this.InputSelection.Padding = new System.Windows.Forms.Padding(6, 2, 10, 5);
            this.InputSelection.Size = new System.Drawing.Size(303, 29);
            this.InputSelection.TabIndex = 1;
            // 
            // InputLabel
            // 
            this.InputLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.InputLabel.AutoSize = true;
            this.InputLabel.Location = new System.Drawing.Point(3, 9);
            this.InputLabel.Name = "InputLabel";
            this.InputLabel.Padding = new System.Windows.Forms.Padding(4, 0, 0, 4);
            this.InputLabel.Size = new System.Drawing.Size(38, 17);
            this.InputLabel.TabIndex = 13;
            this.InputLabel.Text = "Input:";
            // 
            // TrainingLabel
            // 
            this.TrainingLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.TrainingLabel.AutoSize = true;
            this.TrainingLabel.Location = new System.Drawing.Point(3, 41);
            this.TrainingLabel.Name = "TrainingLabel";
            this.TrainingLabel.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            this.TrainingLabel.Size = new System.Drawing.Size(52, 13);
            this.TrainingLabel.TabIndex = 15;
            this.TrainingLabel.Text = "Training:";
            // 
            // InfoLabel
            // 
            this.InfoLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.InfoLabel.AutoSize = true;
            this.InfoLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.InfoLabel.Location = new System.Drawing.Point(61, 62);
            this.InfoLabel.MinimumSize = new System.Drawing.Size(0, 21);
            this.InfoLabel.Name = "InfoLabel";
            this.InfoLabel.Padding = new System.Windows.Forms.Padding(14, 0, 0, 0);
            this.InfoLabel.Size = new System.Drawing.Size(60, 21);
            this.InfoLabel.TabIndex = 10;
            this.InfoLabel.Text = "Info Info";
            this.InfoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // TrainingName
            // 
            this.TrainingName.AutoEllipsis = true;
            this.TrainingName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TrainingName.Location = new System.Drawing.Point(61, 35);
            this.TrainingName.Name = "TrainingName";
            this.TrainingName.Padding = new System.Windows.Forms.Padding(14, 5, 0, 5);
            this.TrainingName.Size = new System.Drawing.Size(273, 25);
            this.TrainingName.TabIndex = 16;
            this.TrainingName.Text = "name";
            // 
            // RefreshButtonContainer
            // 
            this.RefreshButtonContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.RefreshButtonContainer.AutoSize = false;
            this.RefreshButtonContainer.Dock = System.Windows.Forms.DockStyle.None;
            this.RefreshButtonContainer.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.RefreshButtonContainer.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.RefreshButton});
            this.RefreshButtonContainer.Location = new System.Drawing.Point(337, 35);
            this.RefreshButtonContainer.Name = "RefreshButtonContainer";
            this.RefreshButtonContainer.Padding = new System.Windows.Forms.Padding(0);
            this.RefreshButtonContainer.Size = new System.Drawing.Size(30, 25);
            this.RefreshButtonContainer.TabIndex = 17;
            // 
            // RefreshButton
            // 
            this.RefreshButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.RefreshButton.Image = Properties.Resources.Refresh_16x;
            this.RefreshButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.RefreshButton.Margin = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.RefreshButton.Name = "RefreshButton";
            this.RefreshButton.Size = new System.Drawing.Size(23, 24);
            this.RefreshButton.Text = "Refresh";
            this.RefreshButton.ToolTipText = "A different/newer training with the same name exists in the current Image Set.  Update to this Training?";
            this.RefreshButton.Click += new System.EventHandler(this.RefreshButton_Click);
            // 
            // StartTableLayyout
            // 
            this.StartTableLayyout.AutoSize = true;
            this.StartTableLayyout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.StartTableLayyout.ColumnCount = 4;
            this.StartTableLayyout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.StartTableLayyout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.StartTableLayyout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.StartTableLayyout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.StartTableLayyout.Controls.Add(this.m_trainingCreateNewButton, 1, 0);
            this.StartTableLayyout.Controls.Add(this.m_openButton, 2, 0);
            this.StartTableLayyout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.StartTableLayyout.Location = new System.Drawing.Point(0, 0);
            this.StartTableLayyout.Name = "StartTableLayyout";
            this.StartTableLayyout.RowCount = 1;
            this.StartTableLayyout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.StartTableLayyout.Size = new System.Drawing.Size(367, 111);
            this.StartTableLayyout.TabIndex = 4;
            // 
            // m_trainingCreateNewButton
            // 
            this.m_trainingCreateNewButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_trainingCreateNewButton.AutoSize = true;
            this.m_trainingCreateNewButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_trainingCreateNewButton.BackColor = System.Drawing.SystemColors.Control;
            this.m_trainingCreateNewButton.Location = new System.Drawing.Point(65, 43);
            this.m_trainingCreateNewButton.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.m_trainingCreateNewButton.MinimumSize = new System.Drawing.Size(89, 0);
            this.m_trainingCreateNewButton.Name = "m_trainingCreateNewButton";
            this.m_trainingCreateNewButton.Size = new System.Drawing.Size(196, 23);
            this.m_trainingCreateNewButton.TabIndex = 10;
            this.m_trainingCreateNewButton.Text = "Create Training...";
            this.m_trainingCreateNewButton.UseVisualStyleBackColor = false;
            this.m_trainingCreateNewButton.Click += new System.EventHandler(this.CreateTraining_Click);
            // 
            // m_openButton
            // 
            this.m_openButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_openButton.BackColor = System.Drawing.SystemColors.Control;
            this.m_openButton.CanOverflow = false;
            this.m_openButton.Dock = System.Windows.Forms.DockStyle.None;
            this.m_openButton.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_openButton.Location = new System.Drawing.Point(261, 43);
            this.m_openButton.Name = "m_openButton";
            this.m_openButton.Padding = new System.Windows.Forms.Padding(1, 0, 8, 0);
            this.m_openButton.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_openButton.Size = new System.Drawing.Size(40, 25);
            this.m_openButton.TabIndex = 2;
            this.m_openButton.Text = "Load a Training";
            // 
            // ObjectClassificationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.OperatorTableLayout);
            this.Controls.Add(this.StartTableLayyout);
            this.Name = "ObjectClassificationPanel";
            this.Size = new System.Drawing.Size(367, 111);
            this.OperatorTableLayout.ResumeLayout(false);
            this.OperatorTableLayout.PerformLayout();
            this.RefreshButtonContainer.ResumeLayout(false);
            this.RefreshButtonContainer.PerformLayout();
            this.StartTableLayyout.ResumeLayout(false);
            this.StartTableLayyout.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TableLayoutPanel OperatorTableLayout;
        private calnera.analysisui.settings.InputSelectionControl InputSelection;
        private System.Windows.Forms.Label InputLabel;
        private System.Windows.Forms.Label TrainingLabel;
        private System.Windows.Forms.Label InfoLabel;
        private System.Windows.Forms.Label TrainingName;
        private BrowserControls.BrowserToolStrip RefreshButtonContainer;
        private System.Windows.Forms.ToolStripButton RefreshButton;
        private System.Windows.Forms.TableLayoutPanel StartTableLayyout;
        private System.Windows.Forms.Button m_trainingCreateNewButton;
        private BrowserControls.PaletteSettingsToolStrip m_openButton;
    }
}
