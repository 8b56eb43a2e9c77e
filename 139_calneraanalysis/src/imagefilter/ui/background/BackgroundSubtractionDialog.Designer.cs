using System.ComponentModel;
using System.Windows.Forms;
using BrowserControls;

namespace calnera.analysis.imagefilter.ui.background {
    public partial class BackgroundSubtractionDialog : Form {
        private IContainer components = null;

        private SliderControl m_previewFrameSlider;
        private Button m_runButton;
        private Label m_startImageLabel;
        private Label m_correctedImageLabel;
        private Label m_backgroundLabel;
        private PictureBox m_rawImage;
        private PictureBox m_correctedImage;
        private PictureBox m_backgroundImage;
        private SliderControl m_previewPlaneSlider;
        private Panel m_planeSliderPanel;
        private Panel m_frameSliderPanel;
        private Button m_planeLastButton;
        private Button m_planeFirstButton;
        private Button m_lateButton;
        private Button m_earlyButton;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            components = new Container();
            m_runButton = new Button();
            Panel bottomSeparator = new Panel();
            m_startImageLabel = new Label();
            m_correctedImageLabel = new Label();
            m_backgroundLabel = new Label();
            m_rawImage = new PictureBox();
            m_correctedImage = new PictureBox();
            m_backgroundImage = new PictureBox();
            FlowLayoutPanel buttonPanel = new FlowLayoutPanel();
            Button cancelButton = new Button();
            m_planeSliderPanel = new Panel();
            m_previewPlaneSlider = new SliderControl();
            m_planeLastButton = new Button();
            m_planeFirstButton = new Button();
            TableLayoutPanel contentPanel = new TableLayoutPanel();
            Panel verticalSplitter = new Panel();
            m_frameSliderPanel = new Panel();
            m_previewFrameSlider = new SliderControl();
            m_lateButton = new Button();
            m_earlyButton = new Button();
            Panel horizontalSplitter = new Panel();
            Panel horizontalSplitter2 = new Panel();
            Panel panel1 = new Panel();
            Panel panel2 = new Panel();
            m_progressLabel = new Label();
            m_statusImage = new PictureBox();
            m_progressBar = new ProgressBar();
            m_page1 = new Panel();
            m_saveAsPanel = new BrowserControls.Dialogs.StatusDialogPanel();
            m_sourceControl = new SourceControl();
            m_toolTip = new ToolTip(components);
            buttonPanel.SuspendLayout();
            contentPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(m_rawImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(m_correctedImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(m_backgroundImage)).BeginInit();
            m_planeSliderPanel.SuspendLayout();
            m_frameSliderPanel.SuspendLayout();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(m_statusImage)).BeginInit();
            m_page1.SuspendLayout();
            SuspendLayout();
            //
            // bottomSeparator
            //
            bottomSeparator.BorderStyle = BorderStyle.FixedSingle;
            bottomSeparator.Dock = System.Windows.Forms.DockStyle.Bottom;
            bottomSeparator.Location = new System.Drawing.Point(0, 568);
            bottomSeparator.Name = "bottomSeparator";
            bottomSeparator.Size = new System.Drawing.Size(784, 1);
            bottomSeparator.TabIndex = 9;
            //
            // buttonPanel
            //
            buttonPanel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonPanel.AutoSize = true;
            buttonPanel.Controls.Add(cancelButton);
            buttonPanel.Controls.Add(m_runButton);
            buttonPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            buttonPanel.Location = new System.Drawing.Point(602, 0);
            buttonPanel.Name = "footerPanel";
            buttonPanel.Size = new System.Drawing.Size(182, 39);
            buttonPanel.TabIndex = 8;
            //
            // cancelButton
            //
            cancelButton.Location = new System.Drawing.Point(99, 8);
            cancelButton.Margin = new Padding(8);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 1;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new System.EventHandler(cancelButton_Click);
            //
            // m_runButton
            //
            m_runButton.Enabled = false;
            m_runButton.Location = new System.Drawing.Point(8, 8);
            m_runButton.Margin = new Padding(8);
            m_runButton.Name = "m_runButton";
            m_runButton.Size = new System.Drawing.Size(75, 23);
            m_runButton.TabIndex = 0;
            m_runButton.Text = "Run";
            m_runButton.UseVisualStyleBackColor = true;
            m_runButton.Click += new System.EventHandler(m_runButton_Click);
            //
            // m_startImageLabel
            //
            m_startImageLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_startImageLabel.AutoSize = true;
            m_startImageLabel.Location = new System.Drawing.Point(8, 7);
            m_startImageLabel.Name = "m_startImageLabel";
            m_startImageLabel.Size = new System.Drawing.Size(42, 13);
            m_startImageLabel.TabIndex = 0;
            m_startImageLabel.Text = "Original";
            //
            // m_correctedImageLabel
            //
            m_correctedImageLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_correctedImageLabel.AutoSize = true;
            m_correctedImageLabel.Location = new System.Drawing.Point(271, 7);
            m_correctedImageLabel.Name = "m_correctedImageLabel";
            m_correctedImageLabel.Size = new System.Drawing.Size(53, 13);
            m_correctedImageLabel.TabIndex = 3;
            m_correctedImageLabel.Text = "Corrected";
            //
            // m_backgroundLabel
            //
            m_backgroundLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_backgroundLabel.AutoEllipsis = true;
            m_backgroundLabel.AutoSize = true;
            m_backgroundLabel.Location = new System.Drawing.Point(514, 7);
            m_backgroundLabel.Name = "m_backgroundLabel";
            m_backgroundLabel.Size = new System.Drawing.Size(65, 13);
            m_backgroundLabel.TabIndex = 5;
            m_backgroundLabel.Text = "Background";
            //
            // m_rawImage
            //
            m_rawImage.BorderStyle = BorderStyle.FixedSingle;
            m_rawImage.Dock = System.Windows.Forms.DockStyle.Fill;
            m_rawImage.Location = new System.Drawing.Point(8, 23);
            m_rawImage.Name = "m_rawImage";
            m_rawImage.Size = new System.Drawing.Size(237, 333);
            m_rawImage.SizeMode = PictureBoxSizeMode.Zoom;
            m_rawImage.TabIndex = 1;
            m_rawImage.TabStop = false;
            //
            // m_correctedImage
            //
            m_correctedImage.BorderStyle = BorderStyle.FixedSingle;
            m_correctedImage.Dock = System.Windows.Forms.DockStyle.Fill;
            m_correctedImage.Location = new System.Drawing.Point(271, 23);
            m_correctedImage.Name = "m_correctedImage";
            m_correctedImage.Size = new System.Drawing.Size(237, 333);
            m_correctedImage.SizeMode = PictureBoxSizeMode.Zoom;
            m_correctedImage.TabIndex = 4;
            m_correctedImage.TabStop = false;
            //
            // m_backgroundImage
            //
            m_backgroundImage.BorderStyle = BorderStyle.FixedSingle;
            m_backgroundImage.Dock = System.Windows.Forms.DockStyle.Fill;
            m_backgroundImage.Location = new System.Drawing.Point(514, 23);
            m_backgroundImage.Name = "m_backgroundImage";
            m_backgroundImage.Size = new System.Drawing.Size(237, 333);
            m_backgroundImage.SizeMode = PictureBoxSizeMode.Zoom;
            m_backgroundImage.TabIndex = 6;
            m_backgroundImage.TabStop = false;
            //
            // contentPanel
            //
            contentPanel.ColumnCount = 5;
            contentPanel.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33332F));
            contentPanel.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            contentPanel.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            contentPanel.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            contentPanel.ColumnStyles.Add(new ColumnStyle());
            contentPanel.Controls.Add(m_startImageLabel, 0, 0);
            contentPanel.Controls.Add(m_correctedImageLabel, 2, 0);
            contentPanel.Controls.Add(m_backgroundLabel, 3, 0);
            contentPanel.Controls.Add(m_rawImage, 0, 1);
            contentPanel.Controls.Add(m_correctedImage, 2, 1);
            contentPanel.Controls.Add(m_backgroundImage, 3, 1);
            contentPanel.Controls.Add(verticalSplitter, 1, 0);
            contentPanel.Controls.Add(m_planeSliderPanel, 4, 1);
            contentPanel.Controls.Add(m_frameSliderPanel, 0, 2);
            contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            contentPanel.Location = new System.Drawing.Point(0, 168);
            contentPanel.Name = "contentPanel";
            contentPanel.Padding = new Padding(5, 0, 5, 0);
            contentPanel.RowCount = 3;
            contentPanel.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            contentPanel.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            contentPanel.RowStyles.Add(new RowStyle());
            contentPanel.Size = new System.Drawing.Size(784, 389);
            contentPanel.TabIndex = 2;
            //
            // verticalSplitter
            //
            verticalSplitter.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            verticalSplitter.BorderStyle = BorderStyle.FixedSingle;
            verticalSplitter.Location = new System.Drawing.Point(257, 0);
            verticalSplitter.Margin = new Padding(0);
            verticalSplitter.Name = "verticalSplitter";
            contentPanel.SetRowSpan(verticalSplitter, 2);
            verticalSplitter.Size = new System.Drawing.Size(1, 359);
            verticalSplitter.TabIndex = 15;
            //
            // m_planeSliderPanel
            //
            m_planeSliderPanel.Controls.Add(m_previewPlaneSlider);
            m_planeSliderPanel.Controls.Add(m_planeLastButton);
            m_planeSliderPanel.Controls.Add(m_planeFirstButton);
            m_planeSliderPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            m_planeSliderPanel.Location = new System.Drawing.Point(754, 20);
            m_planeSliderPanel.Margin = new Padding(0);
            m_planeSliderPanel.Name = "m_planeSliderPanel";
            m_planeSliderPanel.Size = new System.Drawing.Size(25, 339);
            m_planeSliderPanel.TabIndex = 16;
            //
            // m_previewPlaneSlider
            //
            m_previewPlaneSlider.Alignment = SliderControl.TrackAlignment.BottomRight;
            m_previewPlaneSlider.Dock = System.Windows.Forms.DockStyle.Fill;
            m_previewPlaneSlider.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            m_previewPlaneSlider.LeftValue = 0;
            m_previewPlaneSlider.Location = new System.Drawing.Point(0, 24);
            m_previewPlaneSlider.Margin = new Padding(3, 0, 3, 0);
            m_previewPlaneSlider.Name = "m_previewPlaneSlider";
            m_previewPlaneSlider.Orientation = System.Windows.Forms.Orientation.Vertical;
            m_previewPlaneSlider.RightValue = 10;
            m_previewPlaneSlider.ShowCurrentValueToolTip = true;
            m_previewPlaneSlider.Size = new System.Drawing.Size(25, 291);
            m_previewPlaneSlider.TabIndex = 1;
            m_previewPlaneSlider.TickLabelColor = System.Drawing.SystemColors.ControlText;
            m_previewPlaneSlider.TickLargeFrequency = 0;
            m_previewPlaneSlider.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            m_previewPlaneSlider.TrackGradientStartColor = System.Drawing.Color.DarkGray;
            m_previewPlaneSlider.TrackGradientStopColor = System.Drawing.SystemColors.Control;
            m_previewPlaneSlider.TrackSize = 5;
            m_previewPlaneSlider.ValueStyle = SliderControl.ValueSliderStyle.Marker;
            m_previewPlaneSlider.ValueToLabelConversion = null;
            m_previewPlaneSlider.ValueChanging += m_previewPlaneSlider_ValueChanging;
            m_previewPlaneSlider.ValueChanged += m_previewPlaneSlider_ValueChanging;
            //
            // lastButton
            //
            m_planeLastButton.Dock = System.Windows.Forms.DockStyle.Bottom;
            m_planeLastButton.FlatAppearance.BorderSize = 0;
            m_planeLastButton.FlatStyle = FlatStyle.Flat;
            m_planeLastButton.Image = calnera.analysis.ui.Properties.Resources.plane_last;
            m_planeLastButton.Location = new System.Drawing.Point(0, 315);
            m_planeLastButton.Name = "m_planeLastButton";
            m_planeLastButton.Size = new System.Drawing.Size(25, 24);
            m_planeLastButton.TabIndex = 13;
            m_toolTip.SetToolTip(m_planeLastButton, "Click to increase current plane.");
            m_planeLastButton.UseVisualStyleBackColor = true;
            m_planeLastButton.Click += new System.EventHandler(m_planeLastButton_Click);
            //
            // m_planeFirstButton
            //
            m_planeFirstButton.Dock = DockStyle.Top;
            m_planeFirstButton.FlatAppearance.BorderSize = 0;
            m_planeFirstButton.FlatStyle = FlatStyle.Flat;
            m_planeFirstButton.Image = calnera.analysis.ui.Properties.Resources.plane_first;
            m_planeFirstButton.Location = new System.Drawing.Point(0, 0);
            m_planeFirstButton.Name = "m_planeFirstButton";
            m_planeFirstButton.Size = new System.Drawing.Size(25, 24);
            m_planeFirstButton.TabIndex = 12;
            m_toolTip.SetToolTip(m_planeFirstButton, "Click to decrease current plane.");
            m_planeFirstButton.UseVisualStyleBackColor = true;
            m_planeFirstButton.Click += new System.EventHandler(m_planeFirstButton_Click);
            //
            // m_frameSliderPanel
            //
            contentPanel.SetColumnSpan(m_frameSliderPanel, 4);
            m_frameSliderPanel.Controls.Add(m_previewFrameSlider);
            m_frameSliderPanel.Controls.Add(m_lateButton);
            m_frameSliderPanel.Controls.Add(m_earlyButton);
            m_frameSliderPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            m_frameSliderPanel.Location = new System.Drawing.Point(8, 362);
            m_frameSliderPanel.Name = "m_frameSliderPanel";
            m_frameSliderPanel.Size = new System.Drawing.Size(743, 24);
            m_frameSliderPanel.TabIndex = 17;
            //
            // m_previewFrameSlider
            //
            m_previewFrameSlider.Alignment = SliderControl.TrackAlignment.TopLeft;
            m_previewFrameSlider.Dock = DockStyle.Fill;
            m_previewFrameSlider.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            m_previewFrameSlider.LeftValue = 0;
            m_previewFrameSlider.Location = new System.Drawing.Point(24, 0);
            m_previewFrameSlider.Margin = new Padding(0, 3, 0, 3);
            m_previewFrameSlider.Name = "m_previewFrameSlider";
            m_previewFrameSlider.RightValue = 10;
            m_previewFrameSlider.ShowCurrentValueToolTip = true;
            m_previewFrameSlider.Size = new System.Drawing.Size(695, 24);
            m_previewFrameSlider.TabIndex = 1;
            m_previewFrameSlider.TickLabelColor = System.Drawing.SystemColors.ControlText;
            m_previewFrameSlider.TickLargeFrequency = 0;
            m_previewFrameSlider.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            m_previewFrameSlider.ValueStyle = SliderControl.ValueSliderStyle.Marker;
            m_previewFrameSlider.ValueToLabelConversion = null;
            m_previewFrameSlider.ValueChanging += m_previewFrameSlider_ValueChanging;
            m_previewFrameSlider.ValueChanged += m_previewFrameSlider_ValueChanging;
            //
            // lateButton
            //
            m_lateButton.Dock = DockStyle.Right;
            m_lateButton.FlatAppearance.BorderSize = 0;
            m_lateButton.FlatStyle = FlatStyle.Flat;
            m_lateButton.Image = calnera.analysis.ui.Properties.Resources.late;
            m_lateButton.Location = new System.Drawing.Point(719, 0);
            m_lateButton.Name = "m_lateButton";
            m_lateButton.Size = new System.Drawing.Size(24, 24);
            m_lateButton.TabIndex = 15;
            m_toolTip.SetToolTip(m_lateButton, "Click to increase current time point.");
            m_lateButton.UseVisualStyleBackColor = true;
            m_lateButton.Click += new System.EventHandler(m_lateButton_Click);
            //
            // m_earlyButton
            //
            m_earlyButton.Dock = DockStyle.Left;
            m_earlyButton.FlatAppearance.BorderSize = 0;
            m_earlyButton.FlatStyle = FlatStyle.Flat;
            m_earlyButton.Image = calnera.analysis.ui.Properties.Resources.early;
            m_earlyButton.Location = new System.Drawing.Point(0, 0);
            m_earlyButton.Name = "m_earlyButton";
            m_earlyButton.Size = new System.Drawing.Size(24, 24);
            m_earlyButton.TabIndex = 14;
            m_toolTip.SetToolTip(m_earlyButton, "Click to decrease current time point.");
            m_earlyButton.UseVisualStyleBackColor = true;
            m_earlyButton.Click += new System.EventHandler(m_earlyButton_Click);
            //
            // horizontalSplitter
            //
            horizontalSplitter.BorderStyle = BorderStyle.FixedSingle;
            horizontalSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
            horizontalSplitter.Location = new System.Drawing.Point(0, 557);
            horizontalSplitter.Name = "saveAsSeparator";
            horizontalSplitter.Size = new System.Drawing.Size(784, 1);
            horizontalSplitter.TabIndex = 5;
            //
            // horizontalSplitter2
            //
            horizontalSplitter2.BorderStyle = BorderStyle.FixedSingle;
            horizontalSplitter2.Dock = System.Windows.Forms.DockStyle.Top;
            horizontalSplitter2.Location = new System.Drawing.Point(0, 167);
            horizontalSplitter2.Name = "sourceSeparator";
            horizontalSplitter2.Size = new System.Drawing.Size(784, 1);
            horizontalSplitter2.TabIndex = 5;
            //
            // panel1
            //
            panel1.Controls.Add(panel2);
            panel1.Controls.Add(buttonPanel);
            panel1.Dock = DockStyle.Bottom;
            panel1.Location = new System.Drawing.Point(0, 569);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(784, 39);
            panel1.TabIndex = 6;
            //
            // panel2
            //
            panel2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel2.Controls.Add(m_progressLabel);
            panel2.Controls.Add(m_statusImage);
            panel2.Controls.Add(m_progressBar);
            panel2.Location = new System.Drawing.Point(5, 11);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(594, 18);
            panel2.TabIndex = 11;
            //
            // m_progressLabel
            //
            m_progressLabel.AutoEllipsis = true;
            m_progressLabel.Dock = DockStyle.Fill;
            m_progressLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            m_progressLabel.Location = new System.Drawing.Point(140, 0);
            m_progressLabel.Name = "m_progressLabel";
            m_progressLabel.Size = new System.Drawing.Size(454, 18);
            m_progressLabel.TabIndex = 8;
            m_progressLabel.Text = "Test";
            //
            // m_statusImage
            //
            m_statusImage.Dock = DockStyle.Left;
            m_statusImage.ErrorImage = null;
            m_statusImage.Image = calnera.analysis.ui.Properties.Resources.error;
            m_statusImage.Location = new System.Drawing.Point(124, 0);
            m_statusImage.Margin = new Padding(0);
            m_statusImage.Name = "m_statusImage";
            m_statusImage.Size = new System.Drawing.Size(16, 18);
            m_statusImage.TabIndex = 9;
            m_statusImage.TabStop = false;
            //
            // m_progressBar
            //
            m_progressBar.Dock = DockStyle.Left;
            m_progressBar.Location = new System.Drawing.Point(0, 0);
            m_progressBar.MarqueeAnimationSpeed = 10;
            m_progressBar.Name = "m_progressBar";
            m_progressBar.Size = new System.Drawing.Size(124, 18);
            m_progressBar.TabIndex = 10;
            //
            // m_page1
            //
            m_page1.Controls.Add(contentPanel);
            m_page1.Controls.Add(horizontalSplitter);
            m_page1.Controls.Add(m_saveAsPanel);
            m_page1.Controls.Add(horizontalSplitter2);
            m_page1.Controls.Add(m_sourceControl);
            m_page1.Dock = System.Windows.Forms.DockStyle.Fill;
            m_page1.Location = new System.Drawing.Point(0, 0);
            m_page1.Name = "m_page1";
            m_page1.Size = new System.Drawing.Size(784, 568);
            m_page1.TabIndex = 10;
            //
            // m_saveAsPanel
            //
            m_saveAsPanel.AutoSize = true;
            m_saveAsPanel.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Absolute, 954F));
            m_saveAsPanel.DefaultMessage = null;
            m_saveAsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            m_saveAsPanel.Header = null;
            m_saveAsPanel.Location = new System.Drawing.Point(0, 558);
            m_saveAsPanel.Name = "m_saveAsPanel";
            m_saveAsPanel.Padding = new Padding(5);
            m_saveAsPanel.Size = new System.Drawing.Size(784, 10);
            m_saveAsPanel.TabIndex = 5;
            //
            // m_sourceControl
            //
            m_sourceControl.AutoSize = true;
            m_sourceControl.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_sourceControl.Dock = DockStyle.Top;
            m_sourceControl.Location = new System.Drawing.Point(0, 0);
            m_sourceControl.MinimumSize = new System.Drawing.Size(500, 81);
            m_sourceControl.Name = "m_sourceControl";
            m_sourceControl.Size = new System.Drawing.Size(784, 167);
            m_sourceControl.TabIndex = 2;
            //
            // BackgroundSubtractionDialog
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(784, 608);
            Controls.Add(m_page1);
            Controls.Add(bottomSeparator);
            Controls.Add(panel1);
            MinimumSize = new System.Drawing.Size(800, 600);
            Name = "BackgroundSubtractionDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Background Correction";
            Resize += new System.EventHandler(BackgroundSubtractionDialog_Resize);
            buttonPanel.ResumeLayout(false);
            contentPanel.ResumeLayout(false);
            contentPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(m_rawImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(m_correctedImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(m_backgroundImage)).EndInit();
            m_planeSliderPanel.ResumeLayout(false);
            m_frameSliderPanel.ResumeLayout(false);
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(m_statusImage)).EndInit();
            m_page1.ResumeLayout(false);
            m_page1.PerformLayout();
            ResumeLayout(false);
        }
        private BrowserControls.Dialogs.StatusDialogPanel m_saveAsPanel;
        private Label m_progressLabel;
        private SourceControl m_sourceControl;
        private Panel m_page1;
        private ToolTip m_toolTip;
        private Panel panel1;
        private PictureBox m_statusImage;
        private ProgressBar m_progressBar;
        private Panel panel2;
    }
}
