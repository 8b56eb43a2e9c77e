namespace calnera.eveviewer.tools
{
    partial class DropObject3DOptionsBar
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
                if( m_tagsAutoCompleter != null )
                {
                    m_tagsAutoCompleter.Dispose();
                    m_tagsAutoCompleter = null;
                }
                if( m_model != null )
                {
                    m_model.PropertyChanged -= OnModelPropertyChanged;
                }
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
            this.components = new System.ComponentModel.Container();
            this.layout = new System.Windows.Forms.TableLayoutPanel();
            this.m_toolstrip = new BrowserControls.BrowserToolStrip();
            this.m_marker = new System.Windows.Forms.ToolStripButton();
            this.m_fixedSphere = new System.Windows.Forms.ToolStripButton();
            this.m_dynamicSphere = new System.Windows.Forms.ToolStripButton();
            this.m_diameterToolStrip = new BrowserControls.BrowserToolStrip();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.tagsToolStrip1 = new BrowserControls.BrowserToolStrip();
            this.m_tagTextBox = new System.Windows.Forms.TextBox();
            this.tagsToolStrip2 = new BrowserControls.BrowserToolStrip();
            this.m_clearTagsButton = new System.Windows.Forms.ToolStripButton();
            this.m_diameterTextbox = new calnera.shareui.controls.UnitTextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            var tagsToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            tagsToolStripSeparator.Name = "tagsToolStripSeparator";
            tagsToolStripSeparator.Size = new System.Drawing.Size(6, 25);
            var tagLabel = new System.Windows.Forms.ToolStripLabel();
            tagLabel.Name = "tagLabel";
            tagLabel.Size = new System.Drawing.Size(34, 22);
            tagLabel.Text = "Tags:";
            this.layout.SuspendLayout();
            this.m_toolstrip.SuspendLayout();
            this.m_diameterToolStrip.SuspendLayout();
            this.tagsToolStrip1.SuspendLayout();
            this.tagsToolStrip2.SuspendLayout();
            this.SuspendLayout();
            //
            // layout
            //
            this.layout.AutoSize = true;
            this.layout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.layout.ColumnCount = 5;
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layout.Controls.Add(this.m_toolstrip, 0, 0);
            this.layout.Controls.Add(this.m_diameterToolStrip, 1, 0);
            this.layout.Controls.Add(this.tagsToolStrip1, 2, 0);
            this.layout.Controls.Add(this.m_tagTextBox, 3, 0);
            this.layout.Controls.Add(this.tagsToolStrip2, 4, 0);
            this.layout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layout.Location = new System.Drawing.Point(0, 0);
            this.layout.Name = "layout";
            this.layout.RowCount = 1;
            this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layout.Size = new System.Drawing.Size(542, 25);
            this.layout.TabIndex = 3;
            //
            // m_toolstrip
            //
            this.m_toolstrip.BackColor = System.Drawing.SystemColors.Control;
            this.m_toolstrip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_toolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_toolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_dynamicSphere,
            this.m_fixedSphere,
            this.m_marker});
            this.m_toolstrip.Location = new System.Drawing.Point(2, 0);
            this.m_toolstrip.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
            this.m_toolstrip.Name = "m_toolstrip";
            this.m_toolstrip.Size = new System.Drawing.Size(254, 25);
            this.m_toolstrip.TabIndex = 0;
            //
            // m_marker
            //
            this.m_marker.Image = global::calnera.eveviewer.Properties.Resources.marker_tool_icon_16;
            this.m_marker.Name = "m_marker";
            this.m_marker.Size = new System.Drawing.Size(64, 22);
            this.m_marker.Text = "Marker";
            this.m_marker.ToolTipText = "Click to set a marker object";
            this.m_marker.Click += new System.EventHandler(this.OnMarkerClick);
            //
            // m_fixedSphere
            //
            this.m_fixedSphere.Image = global::calnera.eveviewer.Properties.Resources.sphere_tool_icon_16;
            this.m_fixedSphere.Name = "m_fixedSphere";
            this.m_fixedSphere.Size = new System.Drawing.Size(93, 22);
            this.m_fixedSphere.Text = "Fixed Sphere";
            this.m_fixedSphere.ToolTipText = "Click to place a sphere with the given diameter";
            this.m_fixedSphere.Click += new System.EventHandler(this.OnFixedSphereClick);
            //
            // m_dynamicSphere
            //
            this.m_dynamicSphere.Image = global::calnera.eveviewer.Properties.Resources.dynamic_sphere_tool_icon_16;
            this.m_dynamicSphere.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_dynamicSphere.Name = "m_dynamicSphere";
            this.m_dynamicSphere.Size = new System.Drawing.Size(63, 22);
            this.m_dynamicSphere.Text = "Sphere";
            this.m_dynamicSphere.ToolTipText = "Click and drag to create a sphere";
            this.m_dynamicSphere.Click += new System.EventHandler(this.OnDynamicSphereClick);
            //
            // m_diameterToolStrip
            //
            this.m_diameterToolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.m_diameterToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.m_diameterToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_diameterToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1,
            this.toolStripLabel1});
            this.m_diameterToolStrip.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.m_diameterToolStrip.Location = new System.Drawing.Point(256, 0);
            this.m_diameterToolStrip.Name = "m_diameterToolStrip";
            this.m_diameterToolStrip.Size = new System.Drawing.Size(67, 25);
            this.m_diameterToolStrip.TabIndex = 2;
            //
            // toolStripSeparator1
            //
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            //
            // toolStripLabel1
            //
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(58, 22);
            this.toolStripLabel1.Text = "Diameter:";
            //
            // tagsToolStrip1
            //
            this.tagsToolStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.tagsToolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.tagsToolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tagsToolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            tagsToolStripSeparator,
            tagLabel});
            this.tagsToolStrip1.Location = new System.Drawing.Point(323, 0);
            this.tagsToolStrip1.Name = "tagsToolStrip1";
            this.tagsToolStrip1.Size = new System.Drawing.Size(43, 25);
            this.tagsToolStrip1.TabIndex = 2;
            //
            // m_tagTextBox
            //
            this.m_tagTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tagTextBox.Location = new System.Drawing.Point(366, 2);
            this.m_tagTextBox.Name = "m_tagTextBox";
            this.m_tagTextBox.Size = new System.Drawing.Size(147, 21);
            this.m_tagTextBox.TabIndex = 3;
            this.m_tagTextBox.TextChanged += new System.EventHandler(this.OnTagsTextChanged);
            this.m_tagTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FilterEnterKey);
            //
            // tagsToolStrip2
            //
            this.tagsToolStrip2.BackColor = System.Drawing.SystemColors.Control;
            this.tagsToolStrip2.Dock = System.Windows.Forms.DockStyle.None;
            this.tagsToolStrip2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tagsToolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_clearTagsButton});
            this.tagsToolStrip2.Location = new System.Drawing.Point(516, 0);
            this.tagsToolStrip2.Name = "tagsToolStrip2";
            this.tagsToolStrip2.Size = new System.Drawing.Size(26, 25);
            this.tagsToolStrip2.TabIndex = 1;
            //
            // m_clearTagsButton
            //
            this.m_clearTagsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_clearTagsButton.Name = "m_clearTagsButton";
            this.m_clearTagsButton.Size = new System.Drawing.Size(23, 22);
            this.m_clearTagsButton.Text = "Clear Tags";
            this.m_clearTagsButton.ToolTipText = "Clear tags";
            this.m_clearTagsButton.Click += new System.EventHandler(this.OnClearTagsClicked);
            //
            // m_diameterTextbox
            //
            this.m_diameterTextbox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_diameterTextbox.Location = new System.Drawing.Point(64, 0);
            this.m_diameterTextbox.MinimumSize = new System.Drawing.Size(50, 21);
            this.m_diameterTextbox.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.m_diameterTextbox.Name = "m_diameterTextbox";
            this.m_diameterTextbox.NumberFormat = "";
            this.m_diameterTextbox.Size = new System.Drawing.Size(50, 21);
            this.m_diameterTextbox.TabIndex = 0;
            this.m_diameterTextbox.UnitValue = null;
            //
            // DropObject3DOptionsBar
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.layout);
            this.Name = "DropObject3DOptionsBar";
            this.Size = new System.Drawing.Size(542, 25);
            this.layout.ResumeLayout(false);
            this.layout.PerformLayout();
            this.m_toolstrip.ResumeLayout(false);
            this.m_toolstrip.PerformLayout();
            this.m_diameterToolStrip.ResumeLayout(false);
            this.m_diameterToolStrip.PerformLayout();
            this.tagsToolStrip1.ResumeLayout(false);
            this.tagsToolStrip1.PerformLayout();
            this.tagsToolStrip2.ResumeLayout(false);
            this.tagsToolStrip2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private BrowserControls.BrowserToolStrip m_toolstrip;
        private System.Windows.Forms.ToolStripButton m_marker;
        private System.Windows.Forms.ToolStripButton m_fixedSphere;
        private System.Windows.Forms.ToolStripButton m_dynamicSphere;
        private BrowserControls.BrowserToolStrip tagsToolStrip1;
        private System.Windows.Forms.TextBox m_tagTextBox;
        private BrowserControls.BrowserToolStrip tagsToolStrip2;
        private BrowserControls.BrowserToolStrip m_diameterToolStrip;
        private System.Windows.Forms.TableLayoutPanel layout;
        private System.Windows.Forms.ToolStripButton m_clearTagsButton;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private shareui.controls.UnitTextBox m_diameterTextbox;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;

        #region Legacy

        private System.Windows.Forms.ToolTip toolTip1;

        #endregion
    }
}
