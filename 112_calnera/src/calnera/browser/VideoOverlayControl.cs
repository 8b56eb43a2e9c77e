/*
 * Provides the user control where overlay choices are made: eight check boxes for the overlay
 * items, a position list, and font and color dialogs. The constructor seeds the dialogs from the
 * OverlaySettings defaults and fills the position list. Settings reads all of these back into a
 * fresh OverlaySettings each time it is read. The order of the position list gives the index that
 * PaintText switches on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using calnera.ImageAbstraction;
// using calnera.ImageAbstraction.Bitmap; (not in this code base; nothing of it is used here)
namespace calnera.browser
{
    internal class VideoOverlayControl : UserControl
    {
        private ColorDialog m_colorDialog;
        private FontDialog m_fontDialog;
        private CheckBox m_objects;
        private CheckBox m_absoluteTime;
        private CheckBox m_measure;
        private CheckBox m_channel;
        private CheckBox m_plane;
        private CheckBox m_frame;
        private BrowserControls.SafeComboBox m_position;
        private CheckBox m_scope;
        private CheckBox m_relativeTime;
        private IContainer components;

        /// <summary>
        /// If any setup step throws, the partly built control is disposed before the exception is
        /// rethrown.
        /// </summary>
        public VideoOverlayControl()
        {
            try
            {
                InitializeComponent();

                var overlaySettings = new OverlaySettings();

                this.m_fontDialog.Font = overlaySettings.textFont;
                this.m_colorDialog.Color = overlaySettings.textColor;

                // Item order fixes the index values 0 to 3 that become OverlaySettings.position.
                m_position.Items.Add("Top left");

                m_position.Items.Add("Top right");
                m_position.Items.Add("Bottom left");
                m_position.Items.Add("Bottom right");
                m_position.SelectedIndex = 0;
            }
            catch (Exception)
            {
                Dispose();

                throw;
            }
        }

        /// <summary>
        /// Builds a new OverlaySettings on every read, so later changes in the control do not alter
        /// snapshots already taken. The Objects box starts unchecked, so unlike the OverlaySettings
        /// default, objects stay off until it is ticked.
        /// </summary>
        public OverlaySettings Settings
        {
            get
            {
                var result = new OverlaySettings();
                result.position = this.m_position.SelectedIndex;
                result.textColor = this.m_colorDialog.Color;
                result.textFont = this.m_fontDialog.Font;
                result.useObjects = this.m_objects.Checked;
                result.useChannel = this.m_channel.Checked;
                result.useFrame = this.m_frame.Checked;
                result.useMeasureBar = this.m_measure.Checked;
                result.usePlane = this.m_plane.Checked;
                result.useScope = this.m_scope.Checked;
                result.useAbsoluteTime = this.m_absoluteTime.Checked;
                result.useRelativeTime = m_relativeTime.Checked;
                return result;
            }
        }

        /// <summary>
        /// The font dialog can throw ArgumentException for fonts that are not TrueType. The
        /// exception is caught, and a warning is shown only when the control has a parent.
        /// </summary>
        private void buttonFont_Click(object sender, EventArgs e)
        {
            try
            {
                this.m_fontDialog.ShowDialog();
            }
            catch (ArgumentException)
            {
                if (this.Parent is not null)
                {
                    MessageBox.Show(
                        "Only TrueType fonts are supported. The default font is used.",
                        "Warning",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }
        }

        private void buttonColor_Click(object sender, EventArgs e)
        {
            this.m_colorDialog.ShowDialog();
        }

        /// <summary>
        /// base.Dispose runs in finally, so base cleanup still happens if disposing components
        /// throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (this.components != null)
                    {
                        this.components.Dispose();
                    }
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        /// <summary>
        /// Lays out a one-column table with the items group box above the options group box. The
        /// check boxes sit in two columns at x 12 and 136. The position, font and color rows form a
        /// two-column table.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_scope = new CheckBox();
            this.m_frame = new CheckBox();
            this.m_plane = new CheckBox();
            this.m_channel = new CheckBox();
            this.m_absoluteTime = new CheckBox();
            this.m_relativeTime = new CheckBox();
            this.m_measure = new CheckBox();
            this.m_objects = new CheckBox();
            this.m_position = new BrowserControls.SafeComboBox();
            this.m_colorDialog = new ColorDialog();
            this.m_fontDialog = new FontDialog();
            var contentPanel = new TableLayoutPanel();
            var groupboxItems = new GroupBox();
            var groupboxOptions = new GroupBox();
            var optionsPanel = new TableLayoutPanel();
            var labelPosition = new Label();
            var labelFont = new Label();
            var buttonFont = new Button();
            var labelColor = new Label();
            var buttonColor = new Button();
            contentPanel.SuspendLayout();
            groupboxItems.SuspendLayout();
            groupboxOptions.SuspendLayout();
            optionsPanel.SuspendLayout();
            this.SuspendLayout();

            contentPanel.ColumnCount = 1;
            contentPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            contentPanel.Controls.Add(groupboxItems, 0, 0);
            contentPanel.Controls.Add(groupboxOptions, 0, 1);
            contentPanel.Dock = DockStyle.Fill;
            contentPanel.Location = new Point(0, 0);
            contentPanel.Name = "contentPanel";
            contentPanel.RowCount = 3;
            contentPanel.RowStyles.Add(new RowStyle());
            contentPanel.RowStyles.Add(new RowStyle());
            contentPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            contentPanel.Size = new Size(279, 256);
            contentPanel.TabIndex = 10;

            groupboxItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            groupboxItems.Controls.Add(this.m_scope);
            groupboxItems.Controls.Add(this.m_frame);
            groupboxItems.Controls.Add(this.m_plane);
            groupboxItems.Controls.Add(this.m_channel);
            groupboxItems.Controls.Add(this.m_absoluteTime);
            groupboxItems.Controls.Add(this.m_relativeTime);
            groupboxItems.Controls.Add(this.m_measure);
            groupboxItems.Controls.Add(this.m_objects);
            groupboxItems.Location = new Point(3, 3);
            groupboxItems.Name = "groupboxItems";
            groupboxItems.Padding = new Padding(9);
            groupboxItems.Size = new Size(273, 120);
            groupboxItems.TabIndex = 8;
            groupboxItems.TabStop = false;
            groupboxItems.Text = " Overlays to add ";

            this.m_scope.AutoSize = true;
            this.m_scope.Location = new Point(12, 25);
            this.m_scope.Name = "m_scope";
            this.m_scope.Size = new Size(74, 17);
            this.m_scope.TabIndex = 1;
            this.m_scope.Text = "Image Set";
            this.m_scope.UseVisualStyleBackColor = true;

            this.m_frame.AutoSize = true;
            this.m_frame.Location = new Point(12, 48);
            this.m_frame.Name = "m_frame";
            this.m_frame.Size = new Size(76, 17);
            this.m_frame.TabIndex = 2;
            this.m_frame.Text = "Time Point";
            this.m_frame.UseVisualStyleBackColor = true;

            this.m_plane.AutoSize = true;
            this.m_plane.Location = new Point(12, 71);
            this.m_plane.Name = "m_plane";
            this.m_plane.Size = new Size(53, 17);
            this.m_plane.TabIndex = 3;
            this.m_plane.Text = "Plane";
            this.m_plane.UseVisualStyleBackColor = true;

            this.m_channel.AutoSize = true;
            this.m_channel.Location = new Point(12, 94);
            this.m_channel.Name = "m_channel";
            this.m_channel.Size = new Size(65, 17);
            this.m_channel.TabIndex = 4;
            this.m_channel.Text = "Channel";
            this.m_channel.UseVisualStyleBackColor = true;

            this.m_absoluteTime.AutoSize = true;
            this.m_absoluteTime.Location = new Point(136, 25);
            this.m_absoluteTime.Name = "m_absoluteTime";
            this.m_absoluteTime.Size = new Size(89, 17);
            this.m_absoluteTime.TabIndex = 5;
            this.m_absoluteTime.Text = "Absolute time";
            this.m_absoluteTime.UseVisualStyleBackColor = true;

            this.m_relativeTime.AutoSize = true;
            this.m_relativeTime.Location = new Point(136, 48);
            this.m_relativeTime.Name = "m_relativeTime";
            this.m_relativeTime.Size = new Size(87, 17);
            this.m_relativeTime.TabIndex = 6;
            this.m_relativeTime.Text = "Relative time";
            this.m_relativeTime.UseVisualStyleBackColor = true;

            this.m_measure.AutoSize = true;
            this.m_measure.Location = new Point(136, 71);
            this.m_measure.Name = "m_measure";
            this.m_measure.Size = new Size(85, 17);
            this.m_measure.TabIndex = 7;
            this.m_measure.Text = "Measure bar";
            this.m_measure.UseVisualStyleBackColor = true;

            this.m_objects.AutoSize = true;
            this.m_objects.Location = new Point(136, 94);
            this.m_objects.Name = "m_objects";
            this.m_objects.Size = new Size(62, 17);
            this.m_objects.TabIndex = 8;
            this.m_objects.Text = "Objects";
            this.m_objects.UseVisualStyleBackColor = true;

            groupboxOptions.Controls.Add(optionsPanel);
            groupboxOptions.Dock = DockStyle.Fill;
            groupboxOptions.Location = new Point(3, 135);
            groupboxOptions.Margin = new Padding(3, 9, 3, 3);
            groupboxOptions.Name = "groupboxOptions";
            groupboxOptions.Padding = new Padding(9);
            groupboxOptions.Size = new Size(273, 116);
            groupboxOptions.TabIndex = 9;
            groupboxOptions.TabStop = false;
            groupboxOptions.Text = "Font, Color and Position";

            optionsPanel.AutoSize = true;
            optionsPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            optionsPanel.ColumnCount = 2;
            optionsPanel.ColumnStyles.Add(new ColumnStyle());
            optionsPanel.ColumnStyles.Add(new ColumnStyle());
            optionsPanel.Controls.Add(labelPosition, 0, 0);
            optionsPanel.Controls.Add(this.m_position, 1, 0);
            optionsPanel.Controls.Add(labelFont, 0, 1);
            optionsPanel.Controls.Add(buttonFont, 1, 1);
            optionsPanel.Controls.Add(labelColor, 0, 2);
            optionsPanel.Controls.Add(buttonColor, 1, 2);
            optionsPanel.Dock = DockStyle.Fill;
            optionsPanel.Location = new Point(9, 22);
            optionsPanel.Name = "optionsPanel";
            optionsPanel.RowCount = 4;
            optionsPanel.RowStyles.Add(new RowStyle());
            optionsPanel.RowStyles.Add(new RowStyle());
            optionsPanel.RowStyles.Add(new RowStyle());
            optionsPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            optionsPanel.Size = new Size(255, 85);
            optionsPanel.TabIndex = 4;

            labelPosition.AutoSize = true;
            labelPosition.Dock = DockStyle.Fill;
            labelPosition.Location = new Point(3, 0);
            labelPosition.Name = "labelPosition";
            labelPosition.Size = new Size(47, 27);
            labelPosition.TabIndex = 1;
            labelPosition.Text = "Position:";
            labelPosition.TextAlign = ContentAlignment.MiddleLeft;

            this.m_position.AutoCompleteCustomSource.AddRange(new string[] {
                "Top left",
                "Top right",
                "Bottom left",
                "Bottom right"});
            this.m_position.DropDownStyle = ComboBoxStyle.DropDownList;
            this.m_position.FormattingEnabled = true;
            this.m_position.Location = new Point(56, 3);
            this.m_position.Name = "m_position";
            this.m_position.Size = new Size(175, 21);
            this.m_position.TabIndex = 2;

            labelFont.AutoSize = true;
            labelFont.Dock = DockStyle.Fill;
            labelFont.Location = new Point(3, 27);
            labelFont.Name = "labelFont";
            labelFont.Size = new Size(47, 29);
            labelFont.TabIndex = 3;
            labelFont.Text = "Font:";
            labelFont.TextAlign = ContentAlignment.MiddleLeft;

            buttonFont.Location = new Point(56, 30);
            buttonFont.Name = "buttonFont";
            buttonFont.Size = new Size(150, 23);
            buttonFont.TabIndex = 4;
            buttonFont.Text = "Select Font...";
            buttonFont.UseVisualStyleBackColor = true;
            buttonFont.Click += new EventHandler(this.buttonFont_Click);

            labelColor.AutoSize = true;
            labelColor.Dock = DockStyle.Fill;
            labelColor.Location = new Point(3, 56);
            labelColor.Name = "labelColor";
            labelColor.Size = new Size(47, 29);
            labelColor.TabIndex = 5;
            labelColor.Text = "Color:";
            labelColor.TextAlign = ContentAlignment.MiddleLeft;

            buttonColor.Location = new Point(56, 59);
            buttonColor.Name = "buttonColor";
            buttonColor.Size = new Size(150, 23);
            buttonColor.TabIndex = 6;
            buttonColor.Text = "Select Color...";
            buttonColor.UseVisualStyleBackColor = true;
            buttonColor.Click += new EventHandler(this.buttonColor_Click);

            this.m_colorDialog.AnyColor = true;
            this.m_colorDialog.FullOpen = true;

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(contentPanel);
            this.MinimumSize = new Size(279, 256);
            this.Name = "VideoOverlayControl";
            this.Size = new Size(279, 256);
            contentPanel.ResumeLayout(false);
            groupboxItems.ResumeLayout(false);
            groupboxItems.PerformLayout();
            groupboxOptions.ResumeLayout(false);
            groupboxOptions.PerformLayout();
            optionsPanel.ResumeLayout(false);
            optionsPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
