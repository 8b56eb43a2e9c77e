using System;
using System.Windows.Forms;
using calnera.visionui.util;
using BrowserControls;
using calnera.browser;
using TeltaTec.Resources;
using calnera.browser.util;

namespace calnera.objectstoreui.tools
{
  partial class DropObjectOptionsBar : UserControl
  {
    private DropObjectModel m_model;
    private MultiItemAutoCompleter m_tagsAutoCompleter = null;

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
        if (m_tagsAutoCompleter != null)
        {
          m_tagsAutoCompleter.Dispose();
          m_tagsAutoCompleter = null;
        }
      }
      base.Dispose(disposing);
    }

    #region Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      this.m_toolstrip = new BrowserToolStrip();
      this.m_sphere = new ToolStripButton();
      this.m_marker = new ToolStripButton();
      this.m_region = new ToolStripButton();
      this.m_measurement = new ToolStripButton();
      this.layout = new TableLayoutPanel();
      this.m_commitToolStrip = new BrowserToolStrip();
      this.m_finishButton = new ToolStripButton();
      this.m_cancelButton = new ToolStripButton();
      this.tagsToolStrip1 = new BrowserToolStrip();
      this.m_tagTextBox = new TextBox();
      this.tagsToolStrip2 = new BrowserToolStrip();
      this.m_clearTagsButton = new ToolStripButton();
      this.toolTip1 = new ToolTip(this.components);
      var tagLabel = new ToolStripLabel();
      var tagsToolStripSeparator = new ToolStripSeparator();
      var commitToolStripSeparator = new ToolStripSeparator();
      this.m_toolstrip.SuspendLayout();
      this.layout.SuspendLayout();
      this.m_commitToolStrip.SuspendLayout();
      this.tagsToolStrip1.SuspendLayout();
      this.tagsToolStrip2.SuspendLayout();
      this.SuspendLayout();
      // 
      // tagLabel
      // 
      tagLabel.Name = "tagLabel";
      tagLabel.Size = new System.Drawing.Size(34, 22);
      tagLabel.Text = "Tags:";
      // 
      // tagsToolStripSeparator
      // 
      tagsToolStripSeparator.Name = "tagsToolStripSeparator";
      tagsToolStripSeparator.Size = new System.Drawing.Size(6, 25);
      // 
      // commitToolStripSeparator
      // 
      commitToolStripSeparator.Name = "commitToolStripSeparator";
      commitToolStripSeparator.Size = new System.Drawing.Size(6, 25);
      // 
      // m_toolstrip
      // 
      this.m_toolstrip.BackColor = System.Drawing.SystemColors.Control;
      this.m_toolstrip.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_toolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.m_toolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_sphere,
            this.m_marker,
            this.m_region,
            this.m_measurement});
      this.m_toolstrip.Location = new System.Drawing.Point(2, 0);
      this.m_toolstrip.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
      this.m_toolstrip.Name = "m_toolstrip";
      this.m_toolstrip.Size = new System.Drawing.Size(311, 25);
      this.m_toolstrip.TabIndex = 0;
      // 
      // m_sphere
      // 
      this.m_sphere.Image = global::calnera.objectstoreui.Resources.sphere_tool_icon_16;
      this.m_sphere.Name = "m_sphere";
      this.m_sphere.Size = new System.Drawing.Size(63, 22);
      this.m_sphere.Text = "Sphere";
      this.m_sphere.ToolTipText = "Click and drag to create a sphere";
      this.m_sphere.Click += new System.EventHandler(this.OnSphereClick);
      // 
      // m_marker
      // 
      this.m_marker.Image = global::calnera.objectstoreui.Resources.marker_tool_icon_16;
      this.m_marker.Name = "m_marker";
      this.m_marker.Size = new System.Drawing.Size(64, 22);
      this.m_marker.Text = "Marker";
      this.m_marker.ToolTipText = "Click to set a marker object";
      this.m_marker.Click += new System.EventHandler(this.OnMarkerClick);
      // 
      // m_region
      // 
      this.m_region.Image = global::calnera.objectstoreui.Resources.region_tool_icon_16;
      this.m_region.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_region.Name = "m_region";
      this.m_region.Size = new System.Drawing.Size(64, 22);
      this.m_region.Text = "Region";
      this.m_region.ToolTipText = "Draw a rectangular region ";
      this.m_region.Click += new System.EventHandler(this.OnRegionClick);
      // 
      // m_measurement
      // 
      this.m_measurement.Image = global::calnera.objectstoreui.Resources.measure_object_tool_icon_16;
      this.m_measurement.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_measurement.Name = "m_measurement";
      this.m_measurement.Size = new System.Drawing.Size(86, 22);
      this.m_measurement.Text = "3D Polyline";
      this.m_measurement.ToolTipText = "Set points to create a 3D polyline";
      this.m_measurement.Click += new System.EventHandler(this.OnMeasurementClick);
      // 
      // layout
      // 
      this.layout.AutoSize = true;
      this.layout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
      this.layout.ColumnCount = 5;
      this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 150F));
      this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.layout.Controls.Add(this.m_toolstrip, 0, 0);
      this.layout.Controls.Add(this.m_commitToolStrip, 1, 0);
      this.layout.Controls.Add(this.tagsToolStrip1, 2, 0);
      this.layout.Controls.Add(this.m_tagTextBox, 3, 0);
      this.layout.Controls.Add(this.tagsToolStrip2, 4, 0);
      this.layout.Dock = System.Windows.Forms.DockStyle.Fill;
      this.layout.Location = new System.Drawing.Point(0, 0);
      this.layout.Name = "layout";
      this.layout.RowCount = 1;
      this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.layout.Size = new System.Drawing.Size(587, 25);
      this.layout.TabIndex = 1;
      // 
      // m_commitToolStrip
      // 
      this.m_commitToolStrip.BackColor = System.Drawing.SystemColors.Control;
      this.m_commitToolStrip.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_commitToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.m_commitToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            commitToolStripSeparator,
            this.m_finishButton,
            this.m_cancelButton});
      this.m_commitToolStrip.Location = new System.Drawing.Point(313, 0);
      this.m_commitToolStrip.Name = "m_commitToolStrip";
      this.m_commitToolStrip.Size = new System.Drawing.Size(55, 25);
      this.m_commitToolStrip.TabIndex = 1;
      this.m_commitToolStrip.Text = "toolStrip1";
      // 
      // m_finishButton
      // 
      this.m_finishButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_finishButton.Name = "m_finishButton";
      this.m_finishButton.Size = new System.Drawing.Size(23, 22);
      this.m_finishButton.Text = "Finish";
      this.m_finishButton.ToolTipText = "Finish editing and create a 3D polyline object";
      this.m_finishButton.Click += new System.EventHandler(this.OnFinishButtonClick);
      // 
      // m_cancelButton
      // 
      this.m_cancelButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_cancelButton.Name = "m_cancelButton";
      this.m_cancelButton.Size = new System.Drawing.Size(23, 22);
      this.m_cancelButton.Text = "Cancel";
      this.m_cancelButton.ToolTipText = "Cancel and discard changes";
      this.m_cancelButton.Click += new System.EventHandler(this.OnCancelButtonClick);
      // 
      // tagsToolStrip1
      // 
      this.tagsToolStrip1.BackColor = System.Drawing.SystemColors.Control;
      this.tagsToolStrip1.Dock = System.Windows.Forms.DockStyle.None;
      this.tagsToolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.tagsToolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            tagsToolStripSeparator,
            tagLabel});
      this.tagsToolStrip1.Location = new System.Drawing.Point(368, 0);
      this.tagsToolStrip1.Name = "tagsToolStrip1";
      this.tagsToolStrip1.Size = new System.Drawing.Size(43, 25);
      this.tagsToolStrip1.TabIndex = 2;
      // 
      // m_tagTextBox
      // 
      this.m_tagTextBox.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.m_tagTextBox.Location = new System.Drawing.Point(411, 2);
      this.m_tagTextBox.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
      this.m_tagTextBox.Name = "m_tagTextBox";
      this.m_tagTextBox.Size = new System.Drawing.Size(147, 20);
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
      this.tagsToolStrip2.Location = new System.Drawing.Point(561, 0);
      this.tagsToolStrip2.Name = "tagsToolStrip2";
      this.tagsToolStrip2.Size = new System.Drawing.Size(26, 25);
      this.tagsToolStrip2.TabIndex = 2;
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
      // DropObjectOptionsBar
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSize = true;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
      this.Controls.Add(this.layout);
      this.Name = "DropObjectOptionsBar";
      this.Size = new System.Drawing.Size(587, 25);
      this.m_toolstrip.ResumeLayout(false);
      this.m_toolstrip.PerformLayout();
      this.layout.ResumeLayout(false);
      this.layout.PerformLayout();
      this.m_commitToolStrip.ResumeLayout(false);
      this.m_commitToolStrip.PerformLayout();
      tagsToolStrip1.ResumeLayout(false);
      tagsToolStrip1.PerformLayout();
      tagsToolStrip2.ResumeLayout(false);
      tagsToolStrip2.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private BrowserToolStrip m_toolstrip;
    private ToolStripButton m_marker;
    private ToolStripButton m_sphere;
    private ToolStripButton m_region;
    private ToolStripButton m_measurement;
    private TableLayoutPanel layout;
    private BrowserToolStrip m_commitToolStrip;
    private ToolStripButton m_finishButton;
    private ToolStripButton m_cancelButton;
    private TextBox m_tagTextBox;
    private BrowserToolStrip tagsToolStrip2;
    private ToolStripButton m_clearTagsButton;
    private ToolTip toolTip1;
    private BrowserToolStrip tagsToolStrip1;

    #endregion
  }
}
