using BrowserControls;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.datatransformationui.bleachcorrection
{
    partial class BleachCorrectionDialog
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_previewFrameSlider = new BrowserControls.SliderControl();
            this.m_startImage = new System.Windows.Forms.PictureBox();
            this.m_correctedImage = new System.Windows.Forms.PictureBox();
            this.m_rawImage = new System.Windows.Forms.PictureBox();
            this.m_startImageLabel = new System.Windows.Forms.Label();
            this.m_correctedImageLabel = new System.Windows.Forms.Label();
            this.m_originalImageLabel = new System.Windows.Forms.Label();
            this.m_runButton = new System.Windows.Forms.Button();
            this.m_saveAsPanel = new BrowserControls.Dialogs.StatusDialogPanel();
            this.m_sourcePanel = new calnera.data.transformation.bleachcorrection.SourceSettings();
            this.m_page1 = new System.Windows.Forms.Panel();
            var channelPanel = new System.Windows.Forms.TableLayoutPanel();
            var columnHeader1 = new System.Windows.Forms.ColumnHeader();
            var columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.m_channelList = new System.Windows.Forms.ListView();
            this.thColumn = new System.Windows.Forms.ColumnHeader();
            this.paramColumn = new System.Windows.Forms.ColumnHeader();
            this.m_channelSettings = new calnera.data.transformation.bleachcorrection.ChannelSettingsControl();
            this.m_progressLabel = new System.Windows.Forms.Label();
            var previewFramePanel = new TableLayoutPanel();
            var channelSeparator = new Panel();
            var bottomSeparator = new Panel();
            var footerPanel = new FlowLayoutPanel();
            var cancelButton = new Button();
            var contentPanel = new TableLayoutPanel();
            var panel1 = new Panel();
            var verticalSplitter = new Panel();
            this.m_planeSlider = new BrowserControls.SliderControl();
            var sourceSeparator = new Panel();
            var saveAsSeparator = new Panel();
            ((System.ComponentModel.ISupportInitialize)(this.m_startImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_correctedImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_rawImage)).BeginInit();
            this.m_page1.SuspendLayout();
            channelPanel.SuspendLayout();
            previewFramePanel.SuspendLayout();
            footerPanel.SuspendLayout();
            contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // channelPanel
            // 
            channelPanel.ColumnCount = 2;
            channelPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            channelPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            channelPanel.Controls.Add(this.m_channelList, 0, 0);
            channelPanel.Controls.Add(this.m_channelSettings, 1, 0);
            channelPanel.Controls.Add(this.m_progressLabel, 1, 1);
            channelPanel.Dock = DockStyle.Top;
            channelPanel.Location = new System.Drawing.Point(0, 38);
            channelPanel.Name = "channelPanel";
            channelPanel.Padding = new Padding(5);
            channelPanel.RowCount = 2;
            channelPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            channelPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            channelPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            channelPanel.Size = new System.Drawing.Size(834, 130);
            channelPanel.TabIndex = 0;
            // 
            // m_channelList
            // 
            this.m_channelList.Anchor = ((AnchorStyles) (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
            this.m_channelList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            columnHeader1,
            columnHeader2,
            this.thColumn,
            this.paramColumn});
            this.m_channelList.FullRowSelect = true;
            this.m_channelList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.m_channelList.HideSelection = false;
            this.m_channelList.Location = new System.Drawing.Point(8, 8);
            this.m_channelList.Name = "m_channelList";
            channelPanel.SetRowSpan(this.m_channelList, 2);
            this.m_channelList.Size = new System.Drawing.Size(512, 114);
            this.m_channelList.TabIndex = 10;
            this.m_channelList.UseCompatibleStateImageBehavior = false;
            this.m_channelList.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            columnHeader1.Text = "Channel";
            columnHeader1.Width = 120;
            // 
            // columnHeader2
            // 
            columnHeader2.Text = "Action";
            // 
            // thColumn
            // 
            this.thColumn.Text = "Threshold";
            // 
            // paramColumn
            // 
            this.paramColumn.Text = "Fitting Parameters";
            this.paramColumn.Width = 240;
            // 
            // m_channelSettings
            // 
            this.m_channelSettings.Anchor = AnchorStyles.Left;
            this.m_channelSettings.AutoSize = true;
            this.m_channelSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_channelSettings.Location = new System.Drawing.Point(526, 8);
            this.m_channelSettings.MinimumSize = new System.Drawing.Size(300, 93);
            this.m_channelSettings.Name = "m_channelSettings";
            this.m_channelSettings.Size = new System.Drawing.Size(300, 93);
            this.m_channelSettings.TabIndex = 11;
            // 
            // m_progressLabel
            // 
            this.m_progressLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_progressLabel.Location = new System.Drawing.Point(526, 108);
            this.m_progressLabel.Name = "m_progressLabel";
            this.m_progressLabel.Size = new System.Drawing.Size(300, 17);
            this.m_progressLabel.TabIndex = 8;
            // 
            // previewFramePanel
            // 
            previewFramePanel.Anchor = ((AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
            previewFramePanel.AutoSize = true;
            previewFramePanel.ColumnCount = 1;
            contentPanel.SetColumnSpan(previewFramePanel, 2);
            previewFramePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            previewFramePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            previewFramePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            previewFramePanel.Controls.Add(this.m_previewFrameSlider, 0, 0);
            previewFramePanel.Location = new System.Drawing.Point(302, 343);
            previewFramePanel.Margin = new Padding(0);
            previewFramePanel.Name = "previewFramePanel";
            previewFramePanel.RowCount = 1;
            previewFramePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            previewFramePanel.Size = new System.Drawing.Size(527, 28);
            previewFramePanel.TabIndex = 14;
            // 
            // m_previewFrameSlider
            // 
            this.m_previewFrameSlider.Alignment = BrowserControls.SliderControl.TrackAlignment.BottomRight;
            this.m_previewFrameSlider.Anchor = ((AnchorStyles) (AnchorStyles.Left | AnchorStyles.Right));
            this.m_previewFrameSlider.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_previewFrameSlider.LeftValue = 0;
            this.m_previewFrameSlider.Location = new System.Drawing.Point(3, 3);
            this.m_previewFrameSlider.Name = "m_previewFrameSlider";
            this.m_previewFrameSlider.RightValue = 10;
            this.m_previewFrameSlider.ShowCurrentValueToolTip = true;
            this.m_previewFrameSlider.Size = new System.Drawing.Size(521, 22);
            this.m_previewFrameSlider.TabIndex = 1;
            this.m_previewFrameSlider.TickLabelColor = System.Drawing.SystemColors.ControlText;
            this.m_previewFrameSlider.ValueStyle = BrowserControls.SliderControl.ValueSliderStyle.Marker;
            this.m_previewFrameSlider.ValueToLabelConversion = null;
            this.m_previewFrameSlider.ValueChanging += new System.EventHandler(this.m_previewframeslider_valuechanging);
            this.m_previewFrameSlider.ValueChanged += new System.EventHandler(this.m_previewframeslider_valuechanging);
            // 
            // m_startImage
            // 
            this.m_startImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_startImage.Dock = DockStyle.Fill;
            this.m_startImage.Location = new System.Drawing.Point(8, 23);
            this.m_startImage.Name = "m_startImage";
            this.m_startImage.Size = new System.Drawing.Size(257, 317);
            this.m_startImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_startImage.TabIndex = 1;
            this.m_startImage.TabStop = false;
            // 
            // m_correctedImage
            // 
            this.m_correctedImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_correctedImage.Dock = DockStyle.Fill;
            this.m_correctedImage.Location = new System.Drawing.Point(305, 23);
            this.m_correctedImage.Name = "m_correctedImage";
            this.m_correctedImage.Size = new System.Drawing.Size(257, 317);
            this.m_correctedImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_correctedImage.TabIndex = 4;
            this.m_correctedImage.TabStop = false;
            // 
            // m_rawImage
            // 
            this.m_rawImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_rawImage.Dock = DockStyle.Fill;
            this.m_rawImage.Location = new System.Drawing.Point(568, 23);
            this.m_rawImage.Name = "m_rawImage";
            this.m_rawImage.Size = new System.Drawing.Size(258, 317);
            this.m_rawImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_rawImage.TabIndex = 6;
            this.m_rawImage.TabStop = false;
            // 
            // channelSeparator
            // 
            channelSeparator.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            channelSeparator.Dock = DockStyle.Top;
            channelSeparator.Location = new System.Drawing.Point(0, 168);
            channelSeparator.Name = "channelSeparator";
            channelSeparator.Size = new System.Drawing.Size(834, 1);
            channelSeparator.TabIndex = 4;
            // 
            // bottomSeparator
            // 
            bottomSeparator.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            bottomSeparator.Dock = DockStyle.Bottom;
            bottomSeparator.Location = new System.Drawing.Point(0, 551);
            bottomSeparator.Name = "bottomSeparator";
            bottomSeparator.Size = new System.Drawing.Size(834, 1);
            bottomSeparator.TabIndex = 4;
            // 
            // footerPanel
            // 
            footerPanel.AutoSize = true;
            footerPanel.Controls.Add(cancelButton);
            footerPanel.Controls.Add(this.m_runButton);
            footerPanel.Dock = DockStyle.Bottom;
            footerPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            footerPanel.Location = new System.Drawing.Point(0, 552);
            footerPanel.Name = "footerPanel";
            footerPanel.Size = new System.Drawing.Size(834, 39);
            footerPanel.TabIndex = 3;
            // 
            // cancelButton
            // 
            cancelButton.Location = new System.Drawing.Point(751, 8);
            cancelButton.Margin = new Padding(8);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 1;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // m_runButton
            // 
            this.m_runButton.Enabled = false;
            this.m_runButton.Location = new System.Drawing.Point(660, 8);
            this.m_runButton.Margin = new Padding(8);
            this.m_runButton.Name = "m_runButton";
            this.m_runButton.Size = new System.Drawing.Size(75, 23);
            this.m_runButton.TabIndex = 0;
            this.m_runButton.Text = "Run";
            this.m_runButton.UseVisualStyleBackColor = true;
            this.m_runButton.Click += new System.EventHandler(this.m_runButton_Click);
            // 
            // contentPanel
            // 
            contentPanel.ColumnCount = 6;
            contentPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33332F));
            contentPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 6F));
            contentPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            contentPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 6F));
            contentPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            contentPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            contentPanel.Controls.Add(panel1, 3, 0);
            contentPanel.Controls.Add(this.m_startImageLabel, 0, 0);
            contentPanel.Controls.Add(this.m_correctedImageLabel, 4, 0);
            contentPanel.Controls.Add(this.m_originalImageLabel, 5, 0);
            contentPanel.Controls.Add(this.m_startImage, 0, 1);
            contentPanel.Controls.Add(this.m_correctedImage, 4, 1);
            contentPanel.Controls.Add(this.m_rawImage, 5, 1);
            contentPanel.Controls.Add(previewFramePanel, 4, 2);
            contentPanel.Controls.Add(verticalSplitter, 1, 0);
            contentPanel.Controls.Add(this.m_planeSlider, 2, 1);
            contentPanel.Dock = DockStyle.Fill;
            contentPanel.Location = new System.Drawing.Point(0, 169);
            contentPanel.Name = "contentPanel";
            contentPanel.Padding = new Padding(5, 0, 5, 0);
            contentPanel.RowCount = 3;
            contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            contentPanel.Size = new System.Drawing.Size(834, 371);
            contentPanel.TabIndex = 2;
            // 
            // panel1
            // 
            panel1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left));
            panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            panel1.Location = new System.Drawing.Point(296, 0);
            panel1.Margin = new Padding(0);
            panel1.Name = "panel1";
            contentPanel.SetRowSpan(panel1, 3);
            panel1.Size = new System.Drawing.Size(1, 371);
            panel1.TabIndex = 16;
            // 
            // m_startImageLabel
            // 
            this.m_startImageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_startImageLabel.AutoSize = true;
            this.m_startImageLabel.Location = new System.Drawing.Point(8, 7);
            this.m_startImageLabel.Name = "m_startImageLabel";
            this.m_startImageLabel.Size = new System.Drawing.Size(60, 13);
            this.m_startImageLabel.TabIndex = 0;
            this.m_startImageLabel.Text = "Start image";
            // 
            // m_correctedImageLabel
            // 
            this.m_correctedImageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_correctedImageLabel.AutoSize = true;
            this.m_correctedImageLabel.Location = new System.Drawing.Point(305, 7);
            this.m_correctedImageLabel.Name = "m_correctedImageLabel";
            this.m_correctedImageLabel.Size = new System.Drawing.Size(53, 13);
            this.m_correctedImageLabel.TabIndex = 3;
            this.m_correctedImageLabel.Text = "Corrected";
            // 
            // m_originalImageLabel
            // 
            this.m_originalImageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_originalImageLabel.AutoSize = true;
            this.m_originalImageLabel.Location = new System.Drawing.Point(568, 7);
            this.m_originalImageLabel.Name = "m_originalImageLabel";
            this.m_originalImageLabel.Size = new System.Drawing.Size(42, 13);
            this.m_originalImageLabel.TabIndex = 5;
            this.m_originalImageLabel.Text = "Original";
            // 
            // verticalSplitter
            // 
            verticalSplitter.Anchor = ((AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right));
            verticalSplitter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            verticalSplitter.Location = new System.Drawing.Point(273, 0);
            verticalSplitter.Margin = new Padding(0);
            verticalSplitter.Name = "verticalSplitter";
            contentPanel.SetRowSpan(verticalSplitter, 3);
            verticalSplitter.Size = new System.Drawing.Size(1, 371);
            verticalSplitter.TabIndex = 15;
            // 
            // m_planeSlider
            // 
            this.m_planeSlider.Anchor = ((AnchorStyles) (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
            this.m_planeSlider.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.m_planeSlider.LeftValue = 0;
            this.m_planeSlider.Location = new System.Drawing.Point(274, 23);
            this.m_planeSlider.Margin = new Padding(0, 3, 3, 3);
            this.m_planeSlider.Name = "m_planeSlider";
            this.m_planeSlider.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.m_planeSlider.RightValue = 10;
            this.m_planeSlider.ShowCurrentValueToolTip = true;
            this.m_planeSlider.Size = new System.Drawing.Size(19, 317);
            this.m_planeSlider.TabIndex = 17;
            this.m_planeSlider.TickStyle = System.Windows.Forms.TickStyle.None;
            this.m_planeSlider.TrackGradientStartColor = System.Drawing.Color.DarkGray;
            this.m_planeSlider.TrackGradientStopColor = System.Drawing.SystemColors.Control;
            this.m_planeSlider.Value = 2;
            this.m_planeSlider.ValueStyle = BrowserControls.SliderControl.ValueSliderStyle.Marker;
            this.m_planeSlider.ValueToLabelConversion = null;
            this.m_planeSlider.ValueChanging += new System.EventHandler(this.m_previewPlaneSlider_ValueChanging);
            this.m_planeSlider.ValueChanged += new System.EventHandler(this.m_previewPlaneSlider_ValueChanging);
            // 
            // sourceSeparator
            // 
            sourceSeparator.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            sourceSeparator.Dock = DockStyle.Top;
            sourceSeparator.Location = new System.Drawing.Point(0, 37);
            sourceSeparator.Name = "sourceSeparator";
            sourceSeparator.Size = new System.Drawing.Size(834, 1);
            sourceSeparator.TabIndex = 5;
            // 
            // saveAsSeparator
            // 
            saveAsSeparator.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            saveAsSeparator.Dock = DockStyle.Bottom;
            saveAsSeparator.Location = new System.Drawing.Point(0, 540);
            saveAsSeparator.Name = "saveAsSeparator";
            saveAsSeparator.Size = new System.Drawing.Size(834, 1);
            saveAsSeparator.TabIndex = 5;
            // 
            // m_sourcePanel
            // 
            this.m_sourcePanel.AutoSize = true;
            this.m_sourcePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_sourcePanel.Dock = DockStyle.Top;
            this.m_sourcePanel.Location = new System.Drawing.Point(0, 0);
            this.m_sourcePanel.Name = "m_sourcePanel";
            this.m_sourcePanel.Padding = new Padding(5);
            this.m_sourcePanel.Size = new System.Drawing.Size(834, 37);
            this.m_sourcePanel.TabIndex = 6;
            // 
            // m_saveAsPanel
            // 
            this.m_saveAsPanel.AutoSize = true;
            this.m_saveAsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 954F));
            this.m_saveAsPanel.DefaultMessage = null;
            this.m_saveAsPanel.Dock = DockStyle.Bottom;
            this.m_saveAsPanel.Header = null;
            this.m_saveAsPanel.Location = new System.Drawing.Point(0, 541);
            this.m_saveAsPanel.Name = "m_saveAsPanel";
            this.m_saveAsPanel.Padding = new Padding(5);
            this.m_saveAsPanel.Size = new System.Drawing.Size(834, 10);
            this.m_saveAsPanel.TabIndex = 5;
            // 
            // m_page1
            // 
            this.m_page1.Controls.Add(contentPanel);
            this.m_page1.Controls.Add(saveAsSeparator);
            this.m_page1.Controls.Add(this.m_saveAsPanel);
            this.m_page1.Controls.Add(channelSeparator);
            this.m_page1.Controls.Add(channelPanel);
            this.m_page1.Controls.Add(sourceSeparator);
            this.m_page1.Controls.Add(this.m_sourcePanel);
            this.m_page1.Dock = DockStyle.Fill;
            this.m_page1.Location = new System.Drawing.Point(0, 0);
            this.m_page1.Name = "m_page1";
            this.m_page1.Size = new System.Drawing.Size(834, 551);
            this.m_page1.TabIndex = 7;
            // 
            // BleachCorrectionDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(834, 591);
            this.Controls.Add(this.m_page1);
            this.Controls.Add(bottomSeparator);
            this.Controls.Add(footerPanel);
            this.MinimumSize = new System.Drawing.Size(800, 600);
            this.Name = "BleachCorrectionDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Bleach Correction";
            channelPanel.ResumeLayout(false);
            channelPanel.PerformLayout();
            previewFramePanel.ResumeLayout(false);
            footerPanel.ResumeLayout(false);
            contentPanel.ResumeLayout(false);
            contentPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_startImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_correctedImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_rawImage)).EndInit();
            this.m_page1.ResumeLayout(false);
            this.m_page1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private SliderControl m_previewFrameSlider;
        private PictureBox m_startImage;
        private PictureBox m_correctedImage;
        private PictureBox m_rawImage;
        private Label m_startImageLabel;
        private Label m_correctedImageLabel;
        private Label m_originalImageLabel;
        private Button m_runButton;
        private BrowserControls.Dialogs.StatusDialogPanel m_saveAsPanel;
        private data.transformation.bleachcorrection.SourceSettings m_sourcePanel;
        private System.Windows.Forms.Panel m_page1;
        private ListView m_channelList;
        private Label m_progressLabel;
        private data.transformation.bleachcorrection.ChannelSettingsControl m_channelSettings;
        private ColumnHeader paramColumn;
        private ColumnHeader thColumn;
        private SliderControl m_planeSlider;

    }
}
