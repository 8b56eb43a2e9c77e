/*
 * Settings panel for a segmentation classifier operation with two layouts. When the operation has
 * no configuration it shows a start layout with create and load buttons. When it has one it shows
 * the training name, a summary line and a multi-channel selector. The host calls UpdateUIControls
 * on each settings change, which refreshes the channel selector by change kind and one-shot flags
 * and then sizes the summary row through UpdateVisibility. UpdateTrainingPanelUI switches layouts,
 * the refresh button and column sizing depending on whether a configuration is passed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.analysis.classifier;
using calnera.analysis.classifier.operation.scikit;
using calnera.analysis.core;
using calnera.analysis.ui.classifier.util;
// using calnera.ui.dockableviews;
using BrowserControls;
// using BrowserControls.SearchCollection;
// using ObjectStore.Dialogs;

namespace calnera.analysis.ui.classifier.imageML
{
    public class MLSegmenterControl : ClassifierBaseControl, IOutputSettingsControl
    {
        private System.ComponentModel.IContainer components = null;
        private Label m_infoLabel;
        private TableLayoutPanel mainPanel;
        private TableLayoutPanel buttonLabelPanel;
        private Label m_trainingLabel;
        private Label m_channelLabel;
        private Panel m_trainingPanel;
        private ClassifierMultiChannelSelector m_channelSelectionControl;
        private Button m_multiChannelSelectionButton;
        private TableLayoutPanel m_refreshbuttonPanel;
        private BrowserToolStrip miniToolStrip;
        private ToolTip toolTip1;
        private PaletteSettingsToolStrip m_openButton;
        private Button refreshButton;
        private TableLayoutPanel StartTableLayyout;
        private Button m_trainingCreateNewButton;
        private Label m_trainingNameLabel;

        public MLSegmenterControl()
        {
            InitializeComponent();

            // Sets the summary row height before the control is first shown, from whatever
            // configuration the operation already has.
            UpdateVisibility();
            m_openButton.ImageList = new ImageList();
            // The list holds this single image, so ImageIndex 0 below refers to it.
            m_openButton.ImageList.Images.Add(TeltaTec.Resources.Images16.FileImport);
            m_openButton.SettingsButton.DropDownOpening += OpenButton_Click;
            m_openButton.SettingsButton.ImageIndex = 0;
            // Remembers the width so GetPreferredSize can rerun channel selection only after a
            // width change.
            m_lastWidth = Width;

            m_channelSelectionControl.UpdateChannelSelection();

        }

        public override ClassifierMultiChannelSelector ScikitMultiChannelSelector => m_channelSelectionControl;

        public override PaletteSettingsToolStrip OpenButton => m_openButton;

        /// <summary>
        /// Layout asks for a size often, so the channel selector is updated only when the width
        /// actually differs from the last one seen.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            if (m_MLoperation?.Configuration == null)
            {
                // With no configuration only the start row is visible, so the height is fixed at
                // 30 and the proposed width is kept.
                return new Size(proposedSize.Width, 30);
            }

            if (m_lastWidth != Width)
            {
                m_channelSelectionControl.UpdateChannelSelection();
                m_lastWidth = Width;
            }

            return base.GetPreferredSize(proposedSize);
        }

        public override void InitializeOperation()
        {
            SettingsControlGeneralInitializations.ConnectInputPort(m_operation.InputPorts[0], 1, 0);
        }

        public override void UpdateUIControls(SettingsControlChanges changes)
        {
            // Skipped while the operation itself is being updated, so UI refreshes do not feed
            // back into it.
            if (m_operation == null || m_isUpdatingOperation)
                return;

            var mlOperation = (ClassifierSegmentationOperation)m_operation;

            if (mlOperation != null && mlOperation.SetChannelOpenInPipeline)
            {
                m_channelSelectionControl.RefreshAdapater();
                // Clearing the flag makes the adapter refresh run once per request rather than on
                // every update.
                mlOperation.SetChannelOpenInPipeline = false; //only once
            }

            // Channel matching is deferred until the primary input port is connected, then done
            // once and the flag cleared.
            if (m_performChannelMatchWhenConnected && m_operation.GetPrimaryInputPort().IsConnected)
            {
                m_channelSelectionControl.PerformChannelMatching();
                m_performChannelMatchWhenConnected = false;
            }

            if (changes == SettingsControlChanges.New)
            {
                // A new operation first resyncs the selector with the pipeline, then recomputes
                // its selection.
                m_channelSelectionControl.OnPipelineChanged(null, null);
                m_channelSelectionControl.UpdateChannelSelection();
            }

            if (changes == SettingsControlChanges.Local)
            {
                m_channelSelectionControl.UpdateChannelSelection();
            }

            if (changes == SettingsControlChanges.Calculation)
            {
                m_channelSelectionControl.UpdateChannelSelection();
            }

            UpdateVisibility();
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);

            // The open button follows the control's background while the name label keeps its
            // fixed light gray, the same value set at design time.
            m_openButton.BackColor = this.BackColor;

            m_trainingNameLabel.BackColor = Color.FromArgb(255, 250, 250, 250);

        }
        
        protected override void UpdateTrainingPanelUI(MLPixelOperationConfig configuration = null)
        {

            // mainPanel has four columns with buttonLabelPanel starting at column 1; span 2 leaves
            // column 3 for the refresh panel, span 3 covers it when the button is hidden.
            if ((configuration != null) && calnera.analysis.classifier.MLUIutil.CheckForNewerVersionInDocument(configuration, m_metaInfoHelper, m_operation))
            {
                refreshButton.Visible = true;
                mainPanel.SetColumnSpan(buttonLabelPanel, 2);
            }
            else
            {
                refreshButton.Visible = false;
                mainPanel.SetColumnSpan(buttonLabelPanel, 3);
            }

            if (configuration != null)
            {

                StartTableLayyout.Visible = false;
                mainPanel.Visible = true;
                buttonLabelPanel.SetColumnSpan(m_trainingNameLabel, 2);
                // The shown name comes from the operation, not from the configuration argument.
                m_trainingNameLabel.Text = m_MLoperation.ConfigName;

                // Example: 3 channel infos, 3D features, FeatureZoom 0.5 gives "3 channel, 3D
                // features, 50% scaling"; a null Classifier counts as 2D.
                var trainingsInfo = configuration.ChannelInfos.Count().ToString() + " channel, ";
                if (configuration.Classifier?.Uses3DFeatures ?? false)
                {
                    trainingsInfo += "3D features, ";
                }
                else
                {
                    trainingsInfo += "2D features, ";
                }
                trainingsInfo += (configuration.FeatureZoom * 100).ToString() + "% scaling";

                m_infoLabel.Text = trainingsInfo;
                m_trainingNameLabel.TextAlign = ContentAlignment.MiddleLeft;
                m_openButton.Anchor = AnchorStyles.None;
                m_drawBorder = false;
                // Columns 0 and 2 size to content and column 1 takes all remaining width.
                mainPanel.ColumnStyles[0].SizeType = SizeType.AutoSize;
                mainPanel.ColumnStyles[1].SizeType = SizeType.Percent;
                mainPanel.ColumnStyles[1].Width = 100;
                mainPanel.ColumnStyles[2].SizeType = SizeType.AutoSize;
            }
            else
            {

                StartTableLayyout.Visible = true;
                mainPanel.Visible = false;
                m_openButton.Anchor = AnchorStyles.Left;
                // The border is drawn around the name label only in the no-configuration state;
                // see trainingNameLabel_Paint.
                m_drawBorder = true;
                // Without a configuration the three columns are split 30/40/30 percent.
                mainPanel.ColumnStyles[0].SizeType = SizeType.Percent;
                mainPanel.ColumnStyles[0].Width = 30;
                mainPanel.ColumnStyles[1].SizeType = SizeType.Percent;
                mainPanel.ColumnStyles[1].Width = 40;
                mainPanel.ColumnStyles[2].SizeType = SizeType.Percent;
                mainPanel.ColumnStyles[2].Width = 30;
            }

        }

        private void trainingNameLabel_Paint(object sender, PaintEventArgs e)
        {
            // Draw a rectangle over the DisplayRectangle of the label.
            if (m_drawBorder == true)
            {
                ControlPaint.DrawBorder(e.Graphics, this.m_trainingNameLabel.DisplayRectangle,
                    SystemColors.ControlDark, ButtonBorderStyle.Solid);
            }
        }

        private void UpdateVisibility()
        {
            if (m_MLoperation?.Configuration != null)
            {
                // Row 1 holds the info label; height 0 collapses it when there is no configuration
                // to summarize.
                mainPanel.RowStyles[1].Height = 33;
            }
            else
            {
                mainPanel.RowStyles[1].Height = 0;
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // The container owns the tooltip component created in InitializeComponent.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_trainingLabel = new System.Windows.Forms.Label();
            this.buttonLabelPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_trainingNameLabel = new System.Windows.Forms.Label();
            this.m_refreshbuttonPanel = new System.Windows.Forms.TableLayoutPanel();
            this.refreshButton = new System.Windows.Forms.Button();
            this.m_infoLabel = new System.Windows.Forms.Label();
            this.m_channelLabel = new System.Windows.Forms.Label();
            this.m_channelSelectionControl = new calnera.analysis.ui.classifier.imageML.ClassifierMultiChannelSelector();
            this.m_openButton = new BrowserControls.PaletteSettingsToolStrip();
            this.m_trainingPanel = new System.Windows.Forms.Panel();
            this.m_multiChannelSelectionButton = new System.Windows.Forms.Button();
            this.miniToolStrip = new BrowserControls.BrowserToolStrip();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.StartTableLayyout = new System.Windows.Forms.TableLayoutPanel();
            this.m_trainingCreateNewButton = new System.Windows.Forms.Button();
            this.mainPanel.SuspendLayout();
            this.buttonLabelPanel.SuspendLayout();
            this.m_refreshbuttonPanel.SuspendLayout();
            this.StartTableLayyout.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.AutoSize = true;
            this.mainPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.mainPanel.ColumnCount = 4;
            this.mainPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.mainPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mainPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.mainPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.mainPanel.Controls.Add(this.m_trainingLabel, 0, 0);
            this.mainPanel.Controls.Add(this.buttonLabelPanel, 1, 0);
            this.mainPanel.Controls.Add(this.m_refreshbuttonPanel, 3, 0);
            this.mainPanel.Controls.Add(this.m_infoLabel, 1, 1);
            this.mainPanel.Controls.Add(this.m_channelSelectionControl, 0, 2);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Margin = new System.Windows.Forms.Padding(0, 0, 5, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.RowCount = 3;
            this.mainPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.mainPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.mainPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 33F));
            this.mainPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.mainPanel.Size = new System.Drawing.Size(189, 89);
            this.mainPanel.TabIndex = 0;
            // 
            // m_trainingLabel
            // 
            this.m_trainingLabel.AutoSize = true;
            this.m_trainingLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_trainingLabel.Location = new System.Drawing.Point(3, 0);
            this.m_trainingLabel.MinimumSize = new System.Drawing.Size(0, 21);
            this.m_trainingLabel.Name = "m_trainingLabel";
            this.m_trainingLabel.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            this.m_trainingLabel.Size = new System.Drawing.Size(65, 28);
            this.m_trainingLabel.TabIndex = 10;
            this.m_trainingLabel.Text = "Training:";
            this.m_trainingLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonLabelPanel
            // 
            this.buttonLabelPanel.AutoSize = true;
            this.buttonLabelPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonLabelPanel.ColumnCount = 2;
            this.mainPanel.SetColumnSpan(this.buttonLabelPanel, 2);
            this.buttonLabelPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.buttonLabelPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.buttonLabelPanel.Controls.Add(this.m_trainingNameLabel, 0, 0);
            this.buttonLabelPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonLabelPanel.Location = new System.Drawing.Point(71, 0);
            this.buttonLabelPanel.Margin = new System.Windows.Forms.Padding(0, 0, 0, 1);
            this.buttonLabelPanel.Name = "buttonLabelPanel";
            this.buttonLabelPanel.RowCount = 1;
            this.buttonLabelPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.buttonLabelPanel.Size = new System.Drawing.Size(83, 27);
            this.buttonLabelPanel.TabIndex = 0;
            // 
            // m_trainingNameLabel
            // 
            this.m_trainingNameLabel.AutoEllipsis = true;
            this.m_trainingNameLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(250)))), ((int)(((byte)(250)))));
            this.m_trainingNameLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_trainingNameLabel.Location = new System.Drawing.Point(2, 4);
            this.m_trainingNameLabel.Margin = new System.Windows.Forms.Padding(2, 4, 2, 2);
            this.m_trainingNameLabel.MinimumSize = new System.Drawing.Size(0, 21);
            this.m_trainingNameLabel.Name = "m_trainingNameLabel";
            this.m_trainingNameLabel.Size = new System.Drawing.Size(79, 21);
            this.m_trainingNameLabel.TabIndex = 10;
            this.m_trainingNameLabel.Text = "Create Training";
            this.m_trainingNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.m_trainingNameLabel.Paint += new System.Windows.Forms.PaintEventHandler(this.trainingNameLabel_Paint);
            // 
            // m_refreshbuttonPanel
            // 
            this.m_refreshbuttonPanel.AutoSize = true;
            this.m_refreshbuttonPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_refreshbuttonPanel.ColumnCount = 1;
            this.m_refreshbuttonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_refreshbuttonPanel.Controls.Add(this.refreshButton, 0, 0);
            this.m_refreshbuttonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_refreshbuttonPanel.Location = new System.Drawing.Point(157, 3);
            this.m_refreshbuttonPanel.Name = "m_refreshbuttonPanel";
            this.m_refreshbuttonPanel.Padding = new System.Windows.Forms.Padding(0, 0, 6, 0);
            this.m_refreshbuttonPanel.RowCount = 1;
            this.m_refreshbuttonPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 33F));
            this.m_refreshbuttonPanel.Size = new System.Drawing.Size(29, 22);
            this.m_refreshbuttonPanel.TabIndex = 13;
            // 
            // refreshButton
            // 
            this.refreshButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.refreshButton.AutoSize = true;
            this.refreshButton.BackColor = System.Drawing.Color.Transparent;
            this.refreshButton.Image = global::calnera.analysis.ui.classifier.Properties.Resources.Refresh_16x;
            this.refreshButton.Location = new System.Drawing.Point(0, 0);
            this.refreshButton.Margin = new System.Windows.Forms.Padding(0);
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size(23, 22);
            this.refreshButton.TabIndex = 11;
            this.toolTip1.SetToolTip(this.refreshButton, "A different/newer training with the same name exists in the current Image Set. Up" +
        " date to this Training?");
            this.refreshButton.UseVisualStyleBackColor = false;
            this.refreshButton.Visible = false;
            this.refreshButton.Click += new System.EventHandler(this.RefreshButton_Click);
            // 
            // m_infoLabel
            // 
            this.m_infoLabel.AutoSize = true;
            this.mainPanel.SetColumnSpan(this.m_infoLabel, 3);
            this.m_infoLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_infoLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.m_infoLabel.Location = new System.Drawing.Point(74, 28);
            this.m_infoLabel.MinimumSize = new System.Drawing.Size(0, 21);
            this.m_infoLabel.Name = "m_infoLabel";
            this.m_infoLabel.Size = new System.Drawing.Size(112, 28);
            this.m_infoLabel.TabIndex = 10;
            this.m_infoLabel.Text = "Info Info";
            this.m_infoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_channelSelectionControl
            // 
            this.m_channelSelectionControl.AutoSize = true;
            this.mainPanel.SetColumnSpan(this.m_channelSelectionControl, 4);
            this.m_channelSelectionControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_channelSelectionControl.Location = new System.Drawing.Point(74, 59);
            this.m_channelSelectionControl.Name = "m_channelSelectionPanel";
            this.m_channelSelectionControl.Padding = new System.Windows.Forms.Padding(0);
            this.m_channelSelectionControl.Margin = new System.Windows.Forms.Padding(0); 
            this.m_channelSelectionControl.Size = new System.Drawing.Size(152, 33);
            this.m_channelSelectionControl.TabIndex = 13;
            // 
            // m_openButton
            // 
            this.m_openButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_openButton.BackColor = System.Drawing.SystemColors.Control;
            this.m_openButton.CanOverflow = false;
            this.m_openButton.Dock = System.Windows.Forms.DockStyle.None;
            this.m_openButton.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_openButton.Location = new System.Drawing.Point(118, 32);
            this.m_openButton.Name = "m_openButton";
            this.m_openButton.Padding = new System.Windows.Forms.Padding(1, 0, 8, 0);
            this.m_openButton.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_openButton.Size = new System.Drawing.Size(40, 25);
            this.m_openButton.TabIndex = 2;
            this.m_openButton.Text = "Load a Training";
            // 
            // m_trainingPanel
            // 
            this.m_trainingPanel.Location = new System.Drawing.Point(0, 0);
            this.m_trainingPanel.Name = "m_trainingPanel";
            this.m_trainingPanel.Size = new System.Drawing.Size(200, 100);
            this.m_trainingPanel.TabIndex = 0;
            // 
            // miniToolStrip
            // 
            this.miniToolStrip.AccessibleName = "New item selection";
            this.miniToolStrip.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonDropDown;
            this.miniToolStrip.AutoSize = false;
            this.miniToolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.miniToolStrip.CanOverflow = false;
            this.miniToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.miniToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.miniToolStrip.Location = new System.Drawing.Point(20, 22);
            this.miniToolStrip.Name = "miniToolStrip";
            this.miniToolStrip.Padding = new System.Windows.Forms.Padding(20, 0, 1, 0);
            this.miniToolStrip.Size = new System.Drawing.Size(53, 21);
            this.miniToolStrip.TabIndex = 2;

            // 
            // StartTableLayyout
            // 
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
            this.StartTableLayyout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.StartTableLayyout.Size = new System.Drawing.Size(189, 89);
            this.StartTableLayyout.TabIndex = 3;
            // 
            // m_trainingCreateNewButton
            // 
            this.m_trainingCreateNewButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_trainingCreateNewButton.AutoSize = true;
            this.m_trainingCreateNewButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_trainingCreateNewButton.BackColor = System.Drawing.SystemColors.Control;
            this.m_trainingCreateNewButton.Location = new System.Drawing.Point(29, 32);
            this.m_trainingCreateNewButton.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.m_trainingCreateNewButton.MinimumSize = new System.Drawing.Size(89, 0);
            this.m_trainingCreateNewButton.Name = "m_trainingCreateNewButton";
            this.m_trainingCreateNewButton.Size = new System.Drawing.Size(89, 23);
            this.m_trainingCreateNewButton.TabIndex = 10;
            this.m_trainingCreateNewButton.Text = "Create Training...";
            this.m_trainingCreateNewButton.UseVisualStyleBackColor = false;
            this.m_trainingCreateNewButton.Click += new System.EventHandler(this.CreateTraining_Click);
            // 
            // ScikitControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.StartTableLayyout);
            this.Controls.Add(this.mainPanel);
            this.Name = "ScikitControl";
            this.Size = new System.Drawing.Size(189, 89);
            this.mainPanel.ResumeLayout(false);
            this.mainPanel.PerformLayout();
            this.buttonLabelPanel.ResumeLayout(false);
            this.m_refreshbuttonPanel.ResumeLayout(false);
            this.m_refreshbuttonPanel.PerformLayout();
            this.StartTableLayyout.ResumeLayout(false);
            this.StartTableLayyout.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
            
        }
    }
}
