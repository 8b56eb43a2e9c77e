/*
 * Builds a settings panel where the user picks which overlay items to show, their corner position,
 * and the text font and color. The constructor seeds font and color from a default OverlaySettings
 * and fills the position list. The two buttons only open their dialogs, which hold the chosen
 * values until the Settings property copies them, together with the check boxes, into a new
 * OverlaySettings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using BrowserControls;
using MessageBox = System.Windows.Forms.MessageBox;
using static calnera.Browser;

namespace calnera.browser
{
	class VideoOverlayControl : UserControl
	{
        private ColorDialog m_colorDialog;
        private FontDialog m_fontDialog;
        private CheckBox m_objects;
        private CheckBox m_absoluteTime;
        private CheckBox m_measure;
        private CheckBox m_channel;
        private CheckBox m_plane;
        private CheckBox m_frame;
        private SafeComboBox m_position;
        private CheckBox m_scope;
        private CheckBox m_relativeTime; 
        private System.ComponentModel.IContainer components;

		public VideoOverlayControl()
        {
            // Stays true until every setup step has run, so the finally block disposes a
            // half-built control if InitializeComponent or any later line throws.
            bool disposeControl = true;
            try
            {
                // This call is required by the designer.
                InitializeComponent();

                OverlaySettings settings = new OverlaySettings();

                // Set selected font and selected color
                m_fontDialog.Font = settings.textFont;
                m_colorDialog.Color = settings.textColor;

                // The order of these four entries defines the position code: Settings stores
                // SelectedIndex, so Top left is 0, Top right 1, Bottom left 2 and Bottom right 3.
                m_position.Items.Add("Top left");
                m_position.Items.Add("Top right");
                m_position.Items.Add("Bottom left");
                m_position.Items.Add("Bottom right");
                m_position.SelectedIndex = 0;
                GC.KeepAlive(this);
                disposeControl = false;
            }
            finally
            {
                if (disposeControl) { base.Dispose(true); }
            }
        }

        /// <summary>
        /// Each read builds a fresh OverlaySettings, so later changes in the panel do not alter a
        /// snapshot already taken; position stays in 0 to 3 because the list is a DropDownList with
        /// item 0 selected at construction.
        /// </summary>
        public OverlaySettings Settings
        {
            get
            {
                // Get settings from control:
                OverlaySettings returnSettings = new OverlaySettings();
                // Location of overlay:
                returnSettings.position = m_position.SelectedIndex;

                Color selectedColor = m_colorDialog.Color;
                returnSettings.textColor = selectedColor;
                
                returnSettings.textFont = m_fontDialog.Font;

                // Things to display:
                returnSettings.useObjects = m_objects.Checked;
                returnSettings.useChannel = m_channel.Checked;
                returnSettings.useFrame = m_frame.Checked;
                returnSettings.useMeasureBar = m_measure.Checked;
                returnSettings.usePlane = m_plane.Checked;
                returnSettings.useScope = m_scope.Checked;
                returnSettings.useAbsoluteTime = m_absoluteTime.Checked;
                returnSettings.useRelativeTime = m_relativeTime.Checked;

                GC.KeepAlive(this);
                return returnSettings;
            }
        }


        private void buttonFont_Click(object sender, EventArgs e)
        {
            try
            {
                m_fontDialog.ShowDialog();
            }
            catch (ArgumentException)
            {
                // The ArgumentException from the font dialog is swallowed here; the warning box
                // appears only while the control has a parent, otherwise nothing is shown.
                if (Parent != null)
                {
                    MessageBox.Show("Only TrueType fonts are supported. The default font is used.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The dialog result is not checked; Settings later reads m_colorDialog.Color as it stands.
        /// </summary>
        private void buttonColor_Click(object sender, EventArgs e)
        {
            // Open the dialog to change the font color
            m_colorDialog.ShowDialog();
            GC.KeepAlive(this);
        }



        #region Windows Form Designer generated code

        /// <summary>
        /// This method is required to init the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_scope = new System.Windows.Forms.CheckBox();
            this.m_frame = new System.Windows.Forms.CheckBox();
            this.m_plane = new System.Windows.Forms.CheckBox();
            this.m_channel = new System.Windows.Forms.CheckBox();
            this.m_absoluteTime = new System.Windows.Forms.CheckBox();
            this.m_relativeTime = new System.Windows.Forms.CheckBox();
            this.m_measure = new System.Windows.Forms.CheckBox();
            this.m_objects = new System.Windows.Forms.CheckBox();
            this.m_position = new SafeComboBox();
            this.m_colorDialog = new System.Windows.Forms.ColorDialog();
            this.m_fontDialog = new System.Windows.Forms.FontDialog();
            System.Windows.Forms.TableLayoutPanel contentPanel = new System.Windows.Forms.TableLayoutPanel();
            System.Windows.Forms.GroupBox groupboxItems = new System.Windows.Forms.GroupBox();
            System.Windows.Forms.GroupBox groupboxOptions = new System.Windows.Forms.GroupBox();
            System.Windows.Forms.TableLayoutPanel optionsPanel = new System.Windows.Forms.TableLayoutPanel();
            System.Windows.Forms.Label labelPosition = new System.Windows.Forms.Label();
            System.Windows.Forms.Label labelFont = new System.Windows.Forms.Label();
            System.Windows.Forms.Button buttonFont = new System.Windows.Forms.Button();
            System.Windows.Forms.Label labelColor = new System.Windows.Forms.Label();
            System.Windows.Forms.Button buttonColor = new System.Windows.Forms.Button();
            contentPanel.SuspendLayout();
            groupboxItems.SuspendLayout();
            groupboxOptions.SuspendLayout();
            optionsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            contentPanel.ColumnCount = 1;
            contentPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            contentPanel.Controls.Add(groupboxItems, 0, 0);
            contentPanel.Controls.Add(groupboxOptions, 0, 1);
            contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            contentPanel.Location = new System.Drawing.Point(0, 0);
            contentPanel.Name = "contentPanel";
            contentPanel.RowCount = 3;
            contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            contentPanel.Size = new System.Drawing.Size(279, 256);
            contentPanel.TabIndex = 10;
            // 
            // groupboxItems
            // 
            groupboxItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            groupboxItems.Controls.Add(this.m_scope);
            groupboxItems.Controls.Add(this.m_frame);
            groupboxItems.Controls.Add(this.m_plane);
            groupboxItems.Controls.Add(this.m_channel);
            groupboxItems.Controls.Add(this.m_absoluteTime);
            groupboxItems.Controls.Add(this.m_relativeTime);
            groupboxItems.Controls.Add(this.m_measure);
            groupboxItems.Controls.Add(this.m_objects);
            groupboxItems.Location = new System.Drawing.Point(3, 3);
            groupboxItems.Name = "groupboxItems";
            groupboxItems.Padding = new System.Windows.Forms.Padding(9);
            groupboxItems.Size = new System.Drawing.Size(273, 120);
            groupboxItems.TabIndex = 8;
            groupboxItems.TabStop = false;
            groupboxItems.Text = " Overlays to add ";
            // 
            // m_scope
            // 
            this.m_scope.AutoSize = true;
            this.m_scope.Location = new System.Drawing.Point(12, 25);
            this.m_scope.Name = "m_scope";
            this.m_scope.Size = new System.Drawing.Size(74, 17);
            this.m_scope.TabIndex = 1;
            this.m_scope.Text = "Image Set";
            this.m_scope.UseVisualStyleBackColor = true;
            // 
            // m_frame
            // 
            this.m_frame.AutoSize = true;
            this.m_frame.Location = new System.Drawing.Point(12, 48);
            this.m_frame.Name = "m_frame";
            this.m_frame.Size = new System.Drawing.Size(76, 17);
            this.m_frame.TabIndex = 2;
            this.m_frame.Text = "Time Point";
            this.m_frame.UseVisualStyleBackColor = true;
            // 
            // m_plane
            // 
            this.m_plane.AutoSize = true;
            this.m_plane.Location = new System.Drawing.Point(12, 71);
            this.m_plane.Name = "m_plane";
            this.m_plane.Size = new System.Drawing.Size(53, 17);
            this.m_plane.TabIndex = 3;
            this.m_plane.Text = "Plane";
            this.m_plane.UseVisualStyleBackColor = true;
            // 
            // m_channel
            // 
            this.m_channel.AutoSize = true;
            this.m_channel.Location = new System.Drawing.Point(12, 94);
            this.m_channel.Name = "m_channel";
            this.m_channel.Size = new System.Drawing.Size(65, 17);
            this.m_channel.TabIndex = 4;
            this.m_channel.Text = "Channel";
            this.m_channel.UseVisualStyleBackColor = true;
            // 
            // m_absoluteTime
            // 
            this.m_absoluteTime.AutoSize = true;
            this.m_absoluteTime.Location = new System.Drawing.Point(136, 25);
            this.m_absoluteTime.Name = "m_absoluteTime";
            this.m_absoluteTime.Size = new System.Drawing.Size(89, 17);
            this.m_absoluteTime.TabIndex = 5;
            this.m_absoluteTime.Text = "Absolute time";
            this.m_absoluteTime.UseVisualStyleBackColor = true;
            // 
            // m_relativeTime
            // 
            this.m_relativeTime.AutoSize = true;
            this.m_relativeTime.Location = new System.Drawing.Point(136, 48);
            this.m_relativeTime.Name = "m_relativeTime";
            this.m_relativeTime.Size = new System.Drawing.Size(87, 17);
            this.m_relativeTime.TabIndex = 6;
            this.m_relativeTime.Text = "Relative time";
            this.m_relativeTime.UseVisualStyleBackColor = true;
            // 
            // m_measure
            // 
            this.m_measure.AutoSize = true;
            this.m_measure.Location = new System.Drawing.Point(136, 71);
            this.m_measure.Name = "m_measure";
            this.m_measure.Size = new System.Drawing.Size(85, 17);
            this.m_measure.TabIndex = 7;
            this.m_measure.Text = "Measure bar";
            this.m_measure.UseVisualStyleBackColor = true;
            // 
            // m_objects
            // 
            this.m_objects.AutoSize = true;
            this.m_objects.Location = new System.Drawing.Point(136, 94);
            this.m_objects.Name = "m_objects";
            this.m_objects.Size = new System.Drawing.Size(62, 17);
            this.m_objects.TabIndex = 8;
            this.m_objects.Text = "Objects";
            this.m_objects.UseVisualStyleBackColor = true;
            // 
            // groupboxOptions
            // 
            groupboxOptions.Controls.Add(optionsPanel);
            groupboxOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            groupboxOptions.Location = new System.Drawing.Point(3, 135);
            groupboxOptions.Margin = new System.Windows.Forms.Padding(3, 9, 3, 3);
            groupboxOptions.Name = "groupboxOptions";
            groupboxOptions.Padding = new System.Windows.Forms.Padding(9);
            groupboxOptions.Size = new System.Drawing.Size(273, 116);
            groupboxOptions.TabIndex = 9;
            groupboxOptions.TabStop = false;
            groupboxOptions.Text = "Font, Color and Position";
            // 
            // optionsPanel
            // 
            optionsPanel.AutoSize = true;
            optionsPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            optionsPanel.ColumnCount = 2;
            optionsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            optionsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            optionsPanel.Controls.Add(labelPosition, 0, 0);
            optionsPanel.Controls.Add(this.m_position, 1, 0);
            optionsPanel.Controls.Add(labelFont, 0, 1);
            optionsPanel.Controls.Add(buttonFont, 1, 1);
            optionsPanel.Controls.Add(labelColor, 0, 2);
            optionsPanel.Controls.Add(buttonColor, 1, 2);
            optionsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            optionsPanel.Location = new System.Drawing.Point(9, 22);
            optionsPanel.Name = "optionsPanel";
            optionsPanel.RowCount = 4;
            optionsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            optionsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            optionsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            optionsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            optionsPanel.Size = new System.Drawing.Size(255, 85);
            optionsPanel.TabIndex = 4;
            // 
            // labelPosition
            // 
            labelPosition.AutoSize = true;
            labelPosition.Dock = System.Windows.Forms.DockStyle.Fill;
            labelPosition.Location = new System.Drawing.Point(3, 0);
            labelPosition.Name = "labelPosition";
            labelPosition.Size = new System.Drawing.Size(47, 27);
            labelPosition.TabIndex = 1;
            labelPosition.Text = "Position:";
            labelPosition.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_position
            // 
            this.m_position.AutoCompleteCustomSource.AddRange(new string[] {
            "Top left",
            "Top right",
            "Bottom left",
            "Bottom right"});
            this.m_position.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_position.FormattingEnabled = true;
            this.m_position.Location = new System.Drawing.Point(56, 3);
            this.m_position.Name = "m_position";
            this.m_position.Size = new System.Drawing.Size(175, 21);
            this.m_position.TabIndex = 2;
            // 
            // labelFont
            // 
            labelFont.AutoSize = true;
            labelFont.Dock = System.Windows.Forms.DockStyle.Fill;
            labelFont.Location = new System.Drawing.Point(3, 27);
            labelFont.Name = "labelFont";
            labelFont.Size = new System.Drawing.Size(47, 29);
            labelFont.TabIndex = 3;
            labelFont.Text = "Font:";
            labelFont.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonFont
            // 
            buttonFont.Location = new System.Drawing.Point(56, 30);
            buttonFont.Name = "buttonFont";
            buttonFont.Size = new System.Drawing.Size(150, 23);
            buttonFont.TabIndex = 4;
            buttonFont.Text = "Select Font...";
            buttonFont.UseVisualStyleBackColor = true;
            buttonFont.Click += new System.EventHandler(this.buttonFont_Click);
            // 
            // labelColor
            // 
            labelColor.AutoSize = true;
            labelColor.Dock = System.Windows.Forms.DockStyle.Fill;
            labelColor.Location = new System.Drawing.Point(3, 56);
            labelColor.Name = "labelColor";
            labelColor.Size = new System.Drawing.Size(47, 29);
            labelColor.TabIndex = 5;
            labelColor.Text = "Color:";
            labelColor.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonColor
            // 
            buttonColor.Location = new System.Drawing.Point(56, 59);
            buttonColor.Name = "buttonColor";
            buttonColor.Size = new System.Drawing.Size(150, 23);
            buttonColor.TabIndex = 6;
            buttonColor.Text = "Select Color...";
            buttonColor.UseVisualStyleBackColor = true;
            buttonColor.Click += new System.EventHandler(this.buttonColor_Click);
            // 
            // m_colorDialog
            // 
            this.m_colorDialog.AnyColor = true;
            this.m_colorDialog.FullOpen = true;
            // 
            // VideoOverlayControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(contentPanel);
            this.MinimumSize = new System.Drawing.Size(279, 256);
            this.Name = "VideoOverlayControl";
            this.Size = new System.Drawing.Size(279, 256);
            contentPanel.ResumeLayout(false);
            groupboxItems.ResumeLayout(false);
            groupboxItems.PerformLayout();
            groupboxOptions.ResumeLayout(false);
            groupboxOptions.PerformLayout();
            optionsPanel.ResumeLayout(false);
            optionsPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        
        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // base.Dispose sits in the finally block so it still runs if releasing components
            // throws, and the return keeps it from being called a second time below.
            if (disposing)
            {
                try
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }

                    GC.KeepAlive(this);
                }
                finally
                {
                    base.Dispose(disposing);
                }
                return;
            }
            base.Dispose(disposing);
        }
    }
}
