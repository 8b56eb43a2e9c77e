namespace calnera.eveviewer.storyboard
{
    partial class KeyFrameView
    {
        private System.ComponentModel.IContainer components = null;

        private BrowserControls.BrowserToolStrip toolstrip;
        private System.Windows.Forms.ToolStripButton replaceButton;
        private System.Windows.Forms.PictureBox thumbnail;
        private System.Windows.Forms.ToolStripButton remoteButton;
        private System.Windows.Forms.Label m_timeLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label m_cameraImage;
        private System.Windows.Forms.Label m_frameImage;
        private System.Windows.Forms.Label m_opacityImage;
        private System.Windows.Forms.Label m_slicesImage;
        private System.Windows.Forms.ContextMenuStrip m_contextMenu;
        private System.Windows.Forms.ToolStripMenuItem replaceItem;
        private System.Windows.Forms.ToolStripMenuItem removeItem;
        private System.Windows.Forms.ToolStripMenuItem insertToolStripMenuItem;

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
            this.toolstrip = new BrowserControls.BrowserToolStrip();
            this.replaceButton = new System.Windows.Forms.ToolStripButton();
            this.remoteButton = new System.Windows.Forms.ToolStripButton();
            this.m_timeLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_cameraImage = new System.Windows.Forms.Label();
            this.m_frameImage = new System.Windows.Forms.Label();
            this.m_opacityImage = new System.Windows.Forms.Label();
            this.m_slicesImage = new System.Windows.Forms.Label();
            this.thumbnail = new System.Windows.Forms.PictureBox();
            this.m_contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.replaceItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeItem = new System.Windows.Forms.ToolStripMenuItem();
            this.insertToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolstrip.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.thumbnail)).BeginInit();
            this.m_contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolstrip
            // 
            this.toolstrip.BackColor = System.Drawing.SystemColors.Control;
            this.toolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.replaceButton,
            this.remoteButton});
            this.toolstrip.Location = new System.Drawing.Point(1, 1);
            this.toolstrip.Name = "toolstrip";
            this.toolstrip.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            this.toolstrip.Size = new System.Drawing.Size(148, 25);
            this.toolstrip.TabIndex = 0;
            this.toolstrip.Text = "browserToolStrip1";
            this.toolstrip.Click += new System.EventHandler(this.handleChildClick);
            this.toolstrip.DoubleClick += new System.EventHandler(this.handleChildDoubleClick);
            // 
            // replaceButton
            // 
            this.replaceButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.replaceButton.Image = global::calnera.eveviewer.Properties.Resources.keyframe_replace;
            this.replaceButton.Name = "replaceButton";
            this.replaceButton.Size = new System.Drawing.Size(23, 22);
            this.replaceButton.Text = "Replace Keyframe";
            this.replaceButton.Click += new System.EventHandler(this.handleReplaceClick);
            // 
            // remoteButton
            // 
            this.remoteButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.remoteButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.remoteButton.Image = global::calnera.eveviewer.Properties.Resources.action_close;
            this.remoteButton.Name = "remoteButton";
            this.remoteButton.Size = new System.Drawing.Size(23, 22);
            this.remoteButton.Text = "Remove Keyframe";
            this.remoteButton.Click += new System.EventHandler(this.handleRemoveClick);
            // 
            // m_timeLabel
            // 
            this.m_timeLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_timeLabel.Location = new System.Drawing.Point(1, 134);
            this.m_timeLabel.Name = "m_timeLabel";
            this.m_timeLabel.Size = new System.Drawing.Size(148, 15);
            this.m_timeLabel.TabIndex = 4;
            this.m_timeLabel.Text = "01:23:45 (00:00:00)";
            this.m_timeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.m_timeLabel.Click += new System.EventHandler(this.handleChildClick);
            this.m_timeLabel.DoubleClick += new System.EventHandler(this.handleChildDoubleClick);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 6;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 16F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 16F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 16F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 16F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.m_cameraImage, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_frameImage, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_opacityImage, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_slicesImage, 4, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(1, 116);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 18F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(148, 18);
            this.tableLayoutPanel1.TabIndex = 5;
            this.tableLayoutPanel1.Click += new System.EventHandler(this.handleChildClick);
            this.tableLayoutPanel1.DoubleClick += new System.EventHandler(this.handleChildDoubleClick);
            // 
            // m_cameraImage
            // 
            this.m_cameraImage.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_cameraImage.Image = global::calnera.eveviewer.Properties.Resources.keyframe_camera;
            this.m_cameraImage.Location = new System.Drawing.Point(44, 2);
            this.m_cameraImage.Margin = new System.Windows.Forms.Padding(0);
            this.m_cameraImage.Name = "m_cameraImage";
            this.m_cameraImage.Size = new System.Drawing.Size(14, 14);
            this.m_cameraImage.TabIndex = 7;
            this.m_cameraImage.Click += new System.EventHandler(this.handleChildClick);
            this.m_cameraImage.DoubleClick += new System.EventHandler(this.handleChildDoubleClick);
            // 
            // m_frameImage
            // 
            this.m_frameImage.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_frameImage.Image = global::calnera.eveviewer.Properties.Resources.keyframe_frame;
            this.m_frameImage.Location = new System.Drawing.Point(60, 2);
            this.m_frameImage.Margin = new System.Windows.Forms.Padding(0);
            this.m_frameImage.Name = "m_frameImage";
            this.m_frameImage.Size = new System.Drawing.Size(14, 14);
            this.m_frameImage.TabIndex = 8;
            this.m_frameImage.Click += new System.EventHandler(this.handleChildClick);
            this.m_frameImage.DoubleClick += new System.EventHandler(this.handleChildDoubleClick);
            // 
            // m_opacityImage
            // 
            this.m_opacityImage.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_opacityImage.Image = global::calnera.eveviewer.Properties.Resources.keyframe_opacity;
            this.m_opacityImage.Location = new System.Drawing.Point(76, 2);
            this.m_opacityImage.Margin = new System.Windows.Forms.Padding(0);
            this.m_opacityImage.Name = "m_opacityImage";
            this.m_opacityImage.Size = new System.Drawing.Size(14, 14);
            this.m_opacityImage.TabIndex = 9;
            this.m_opacityImage.Click += new System.EventHandler(this.handleChildClick);
            this.m_opacityImage.DoubleClick += new System.EventHandler(this.handleChildDoubleClick);
            // 
            // m_slicesImage
            // 
            this.m_slicesImage.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_slicesImage.Image = global::calnera.eveviewer.Properties.Resources.keyframe_slices;
            this.m_slicesImage.Location = new System.Drawing.Point(92, 2);
            this.m_slicesImage.Margin = new System.Windows.Forms.Padding(0);
            this.m_slicesImage.Name = "m_slicesImage";
            this.m_slicesImage.Size = new System.Drawing.Size(14, 14);
            this.m_slicesImage.TabIndex = 10;
            this.m_slicesImage.Click += new System.EventHandler(this.handleChildClick);
            this.m_slicesImage.DoubleClick += new System.EventHandler(this.handleChildDoubleClick);
            // 
            // thumbnail
            // 
            this.thumbnail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.thumbnail.Location = new System.Drawing.Point(1, 26);
            this.thumbnail.Margin = new System.Windows.Forms.Padding(0);
            this.thumbnail.Name = "thumbnail";
            this.thumbnail.Size = new System.Drawing.Size(148, 90);
            this.thumbnail.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.thumbnail.TabIndex = 3;
            this.thumbnail.TabStop = false;
            this.thumbnail.Click += new System.EventHandler(this.handleChildClick);
            this.thumbnail.DoubleClick += new System.EventHandler(this.handleChildDoubleClick);
            // 
            // m_contextMenu
            // 
            this.m_contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.insertToolStripMenuItem,
            this.replaceItem,
            this.removeItem});
            this.m_contextMenu.Name = "m_contextMenu";
            this.m_contextMenu.Size = new System.Drawing.Size(153, 92);
            this.m_contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.m_contextMenu_Opening);
            // 
            // replaceItem
            // 
            this.replaceItem.Image = global::calnera.eveviewer.Properties.Resources.keyframe_replace;
            this.replaceItem.Name = "replaceItem";
            this.replaceItem.Size = new System.Drawing.Size(152, 22);
            this.replaceItem.Text = "Replace";
            this.replaceItem.Click += new System.EventHandler(this.handleReplaceClick);
            // 
            // removeItem
            // 
            this.removeItem.Image = global::calnera.eveviewer.Properties.Resources.action_close;
            this.removeItem.Name = "removeItem";
            this.removeItem.Size = new System.Drawing.Size(152, 22);
            this.removeItem.Text = "Remove";
            this.removeItem.Click += new System.EventHandler(this.handleRemoveClick);
            // 
            // insertToolStripMenuItem
            // 
            this.insertToolStripMenuItem.Image = global::calnera.eveviewer.Properties.Resources.storyboard_insert;
            this.insertToolStripMenuItem.Name = "insertToolStripMenuItem";
            this.insertToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.insertToolStripMenuItem.Text = "Insert";
            this.insertToolStripMenuItem.Click += new System.EventHandler(this.handleInsertClick);
            // 
            // KeyFrameView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ContextMenuStrip = this.m_contextMenu;
            this.Controls.Add(this.thumbnail);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.m_timeLabel);
            this.Controls.Add(this.toolstrip);
            this.Name = "KeyFrameView";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.toolstrip.ResumeLayout(false);
            this.toolstrip.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.thumbnail)).EndInit();
            this.m_contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
