// using calnera.MachineLearning;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace calnera.analysis.ui.classifier.imageML
{
    /// <summary>
    /// Settings panel for a classifier filter operation. It switches between a start layout (create
    /// or load a training) and a main layout that shows the loaded training, its channel selection
    /// and a result choice. It maps the result combo box index to the operation's ExportClass and
    /// back.
    /// </summary>
    public class MLFilterControl : ClassifierBaseControl
    {
        /// <summary>
        /// The open button gets a one-image list so its settings button can show image index 0.
        /// Opening that button's drop-down runs OpenButton_Click.
        /// </summary>
        public MLFilterControl()
        {
            InitializeComponent();

            m_openButton.ImageList = new ImageList();
            m_openButton.ImageList.Images.Add(TeltaTec.Resources.Images16.FileImport);

            m_openButton.SettingsButton.DropDownOpening += OpenButton_Click;
            m_openButton.SettingsButton.ImageIndex = 0;

            // Seeding the width here means the first GetPreferredSize call only refreshes the
            // channel selector if the width has changed since construction.
            m_lastWidth = this.Width;
        }

        public override ClassifierMultiChannelSelector ScikitMultiChannelSelector
        {
            get { return m_channelSelectionControl; }
        }

        public override BrowserControls.PaletteSettingsToolStrip OpenButton
        {
            get { return m_openButton; }
        }

        /// <summary>
        /// With no configuration the control asks for 0 by 24. Otherwise the width is the proposed
        /// width and the height is the sum of mainPanel's row heights; after UpdateTrainingPanelUI
        /// has shown a training that is 28 + 33 + 28 + 28 = 117.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            if (m_MLoperation?.Configuration == null)
                return new Size(0, 24);

            // The channel selector is refreshed once per width change rather than on every layout
            // pass, and before the rows are summed.
            if (m_lastWidth != this.Width)
            {
                m_channelSelectionControl.UpdateChannelSelection(false);
                m_lastWidth = this.Width;
            }

            // RowStyle.Height is the style value, not a measured height; this works because every
            // mainPanel row is an Absolute row.
            float height = 0;
            foreach (RowStyle row in mainPanel.RowStyles)
                height += row.Height;

            return new Size(proposedSize.Width, (int)height);
        }

        public override void InitializeOperation()
        {
            SettingsControlGeneralInitializations.ConnectInputPort(m_operation.InputPorts[0], 1, 0);
        }

        /// <summary>
        /// Returns early while ExportComboBox_SelectedIndexChanged is writing to the operation, so
        /// the panel's own write does not rebuild the list it came from. It then runs pending
        /// channel matching, rebuilds the result list and refreshes the channel selector for the
        /// input-image, none and image-loaded change kinds.
        /// </summary>
        public override void UpdateUIControls(SettingsControlChanges changes)
        {
            if (m_operation == null || m_isUpdatingOperation)
                return;

            // The flag is cleared after matching, so matching runs only once, on the first update
            // that finds the primary input connected.
            if (m_performChannelMatchWhenConnected && m_operation.GetPrimaryInputPort().IsConnected)
            {
                m_channelSelectionControl.PerformChannelMatching();
                m_performChannelMatchWhenConnected = false;
            }
     
            UpdateConfiguration();

            if (changes == SettingsControlChanges.InputImageChange)
            {
                // On an input image change the selector is first told the pipeline changed, then
                // its selection is refreshed.
                m_channelSelectionControl.OnPipelineChanged(null, null);
                m_channelSelectionControl.UpdateChannelSelection(false);
            }
            if (changes == SettingsControlChanges.None)
            {
                m_channelSelectionControl.UpdateChannelSelection(false);
            }
            if (changes == SettingsControlChanges.ImageLoaded)
            {
                m_channelSelectionControl.UpdateChannelSelection(false);
            }

            var so = (calnera.analysis.classifier.operation.scikit.ClassifierFilterOperation)m_operation;
            if (so != null)
            {
                // Entry 0 is "Labeled Image" and class n sits at entry n + 1. ExportClass -1 gives
                // 0, and ExportClass 2 gives 3. An index past the end leaves the current selection
                // as it is.
                int exportClass = (so.ExportClass < 0) ? 0 : so.ExportClass + 1;
                if (exportClass < m_resultComboBox.Items.Count)
                {
                    m_resultComboBox.SelectedIndex = exportClass;
                }
            }
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            m_openButton.BackColor = this.BackColor;
        }

        /// <summary>
        /// Rebuilds the result list from the current configuration. Nothing changes without an
        /// operation, a pipeline or a configuration.
        /// </summary>
        private void UpdateConfiguration()
        {
            if (m_operation == null || m_operation.Pipeline == null)
                return;

            var configuration = m_MLoperation.Configuration;
            if (configuration == null)
                return;

            // The list is rebuilt from the current classifier each time so its entries always line
            // up with the configuration's class order; rebuilding resets the selection, which is
            // restored below. The handler is detached meanwhile so ExportClass keeps its value.
            m_resultComboBox.SelectedIndexChanged -= ExportComboBox_SelectedIndexChanged;
            m_resultComboBox.Items.Clear();
            // With classes A and B the list becomes Labeled Image, Probability Image (A),
            // Probability Image (B). With no classes it holds only Labeled Image.
            m_resultComboBox.Items.Add("Labeled Image");

            var classes = configuration?.Classifier?.Classes;

            if (classes != null && classes.Length > 0)
            {
                m_resultComboBox.Items.AddRange(
                    classes.Select(cls => "Probability Image (" + cls.Name + ")").ToArray()
                );
            }
            // The handler is attached again before the selection is set, so a selection change
            // raised below goes through it. For the fallback to entry 0 that stores ExportClass
            // -1.
            m_resultComboBox.SelectedIndexChanged += ExportComboBox_SelectedIndexChanged;

            var so = (calnera.analysis.classifier.operation.scikit.ClassifierFilterOperation)m_operation;
            if (so != null)
            {
                // Unlike UpdateUIControls, an ExportClass beyond the rebuilt list, for example
                // after loading a classifier with fewer classes, falls back to Labeled Image.
                int exportClass = (so.ExportClass < 0) ? 0 : so.ExportClass + 1;
                if (exportClass < m_resultComboBox.Items.Count)
                {
                    m_resultComboBox.SelectedIndex = exportClass;
                }
                else
                {
                    m_resultComboBox.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// A configuration shows the main layout and null shows the start layout. numColumns is the
        /// span of the name panel: 3 covers columns 1 to 3, and 2 leaves column 3 for the refresh
        /// button.
        /// </summary>
        protected override void UpdateTrainingPanelUI(calnera.analysis.classifier.MLPixelOperationConfig configuration = null)
        {
            int numColumns = 3;

            // The refresh button appears only when a configuration is given and the check reports
            // another training of the same name in the document.
            if (configuration != null && calnera.analysis.classifier.MLUIutil.CheckForNewerVersionInDocument(configuration, m_metaInfoHelper, m_operation))
            {
                refreshButton.Visible = true;
                m_refreshbuttonPanel.Visible = true;
                numColumns = 2;
            }
            else
            {
                refreshButton.Visible = false;
                m_refreshbuttonPanel.Visible = false;
            }

            if (configuration != null)
            {
                StartTableLayyout.Visible = false;
                mainPanel.Visible = true;

                m_trainingNameLabel.Text = m_MLoperation.ConfigName;
                m_trainingNameLabel.BackColor = Color.FromArgb(255, 250, 250, 250);

                m_trainingLabel.Visible = true;
                m_infoLabel.Visible = true;

                m_trainingCreateNewButton.Visible = false;
                m_trainingNameLabel.Visible = true;

                mainPanel.SetColumnSpan(buttonLabelPanel, numColumns);
                buttonLabelPanel.SetColumnSpan(m_trainingNameLabel, 2);

                // For 3 channels, 3D features and FeatureZoom 0.5 the text reads "3 channel, 3D
                // features, 50% scaling".
                string infoString = configuration.ChannelInfos.Count().ToString() + " channel, ";

                if (configuration.Classifier?.Uses3DFeatures ?? false)
                    infoString += "3D features, ";
                else
                    infoString += "2D features, ";

                infoString = infoString + (configuration.FeatureZoom * 100).ToString() + "% scaling";

                m_infoLabel.Text = infoString;

                m_trainingNameLabel.TextAlign = ContentAlignment.MiddleLeft;
                m_openButton.Anchor = AnchorStyles.None;
                m_drawBorder = false;

                // In the main layout column 1 takes all remaining width. The other columns size to
                // their content.
                mainPanel.ColumnStyles[0].SizeType = SizeType.AutoSize;
                mainPanel.ColumnStyles[1].SizeType = SizeType.Percent;
                mainPanel.ColumnStyles[1].Width = 100;
                mainPanel.ColumnStyles[2].SizeType = SizeType.AutoSize;
                mainPanel.ColumnStyles[3].SizeType = SizeType.AutoSize;

                m_infoLabel.Visible = true;
                m_channelSelectionControl.Visible = true;
                m_resultComboBox.Visible = true;
                m_resultLabel.Visible = true;

                // These two rows are set explicitly so the height summed by GetPreferredSize
                // matches the visible rows.
                mainPanel.RowStyles[1] = new RowStyle(SizeType.Absolute, 33);
                mainPanel.RowStyles[2] = new RowStyle(SizeType.Absolute, 28);
            }
            else
            {
                StartTableLayyout.Visible = true;
                mainPanel.Visible = false;

                refreshButton.Visible = false;
                m_refreshbuttonPanel.Visible = false;

                m_trainingLabel.Visible = false;
                m_infoLabel.Visible = false;

                m_trainingCreateNewButton.Visible = true;
                m_trainingNameLabel.Visible = false;

                mainPanel.SetColumnSpan(buttonLabelPanel, 1);
                buttonLabelPanel.SetColumnSpan(m_trainingNameLabel, 1);

                m_openButton.Anchor = AnchorStyles.Left;
                m_drawBorder = true;

                // The start layout splits the first three columns 30/40/30 percent.
                mainPanel.ColumnStyles[0].SizeType = SizeType.Percent;
                mainPanel.ColumnStyles[0].Width = 30;
                mainPanel.ColumnStyles[1].SizeType = SizeType.Percent;
                mainPanel.ColumnStyles[1].Width = 40;
                mainPanel.ColumnStyles[2].SizeType = SizeType.Percent;
                mainPanel.ColumnStyles[2].Width = 30;
                mainPanel.ColumnStyles[3].SizeType = SizeType.AutoSize;

                m_channelSelectionControl.Visible = false;
                m_resultComboBox.Visible = false;
                m_resultLabel.Visible = false;

                // Collapsing the info and channel rows to 0 hides them in the start layout.
                mainPanel.RowStyles[1] = new RowStyle(SizeType.Absolute, 0);
                mainPanel.RowStyles[2] = new RowStyle(SizeType.Absolute, 0);
            }
        }
        /// <summary>
        /// The border is drawn only in the start layout, where m_drawBorder is true.
        /// </summary>
        private void trainingNameLabel_Paint(object sender, PaintEventArgs e)
        {
            if (m_drawBorder)
                ControlPaint.DrawBorder(e.Graphics, m_trainingNameLabel.DisplayRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
        }
        /// <summary>
        /// Converts the selected index back to a class: index - 1, so Labeled Image gives -1 and
        /// entry 3 gives class 2. m_isUpdatingOperation is held around the write so
        /// UpdateUIControls, if reached meanwhile, returns early. The preview is then refreshed.
        /// </summary>
        private void ExportComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_operation == null)
                return;

            m_isUpdatingOperation = true;

            var classifierFilterOperation = (calnera.analysis.classifier.operation.scikit.ClassifierFilterOperation)this.m_operation;
            if (classifierFilterOperation != null)
            {
                classifierFilterOperation.ExportClass = m_resultComboBox.SelectedIndex - 1;
            }

            m_isUpdatingOperation = false;

            if (m_preview != null)
                m_preview.Update();
        }

        /// <summary>
        /// components owns the context menu and the tooltip, so disposing it releases both.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds both layouts; the designer's RowStyles and ColumnStyles are what
        /// UpdateTrainingPanelUI overwrites by index.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            refreshButton = new System.Windows.Forms.Button();
            mainPanel = new System.Windows.Forms.TableLayoutPanel();
            m_trainingLabel = new System.Windows.Forms.Label();
            m_infoLabel = new System.Windows.Forms.Label();
            buttonLabelPanel = new System.Windows.Forms.TableLayoutPanel();
            m_trainingNameLabel = new System.Windows.Forms.Label();
            m_trainingCreateNewButton = new System.Windows.Forms.Button();
            m_openButton = new BrowserControls.PaletteSettingsToolStrip();
            m_refreshbuttonPanel = new System.Windows.Forms.TableLayoutPanel();
            StartTableLayyout = new System.Windows.Forms.TableLayoutPanel();
            m_channelSelectionControl = new ClassifierMultiChannelSelector();
            m_resultComboBox = new BrowserControls.ComboBoxLight();
            m_resultLabel = new System.Windows.Forms.Label();
            m_trainingPanel = new System.Windows.Forms.Panel();
            m_openContextMenu = new System.Windows.Forms.ContextMenuStrip(components);
            toolTip1 = new System.Windows.Forms.ToolTip(components);
            mainPanel.SuspendLayout();
            buttonLabelPanel.SuspendLayout();
            m_refreshbuttonPanel.SuspendLayout();
            StartTableLayyout.SuspendLayout();
            SuspendLayout();
            //
            // refreshButton
            //
            refreshButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            refreshButton.AutoSize = true;
            refreshButton.BackColor = Color.Transparent;
            refreshButton.Image = Properties.Resources.Refresh_16x;
            refreshButton.Location = new Point(0, 0);
            refreshButton.Margin = new Padding(0);
            refreshButton.Name = "refreshButton";
            refreshButton.Size = new Size(23, 22);
            refreshButton.TabIndex = 11;
            toolTip1.SetToolTip(refreshButton, "A different/newer training with the same name exists in the current Image Set. Up date to this Training?");
            refreshButton.UseVisualStyleBackColor = false;
            refreshButton.Visible = false;
            refreshButton.Click += RefreshButton_Click;
            //
            // mainPanel
            //
            mainPanel.AutoSize = true;
            mainPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            mainPanel.ColumnCount = 4;
            mainPanel.ColumnStyles.Add(new ColumnStyle());
            mainPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            mainPanel.ColumnStyles.Add(new ColumnStyle());
            mainPanel.ColumnStyles.Add(new ColumnStyle());
            mainPanel.Controls.Add(m_trainingLabel, 0, 0);
            mainPanel.Controls.Add(m_infoLabel, 1, 1);
            mainPanel.Controls.Add(buttonLabelPanel, 1, 0);
            mainPanel.Controls.Add(m_refreshbuttonPanel, 3, 0);
            mainPanel.Controls.Add(m_channelSelectionControl, 0, 2);
            mainPanel.Controls.Add(m_resultComboBox, 1, 3);
            mainPanel.Controls.Add(m_resultLabel, 0, 3);
            mainPanel.Dock = DockStyle.Fill;
            mainPanel.Location = new Point(0, 0);
            mainPanel.Margin = new Padding(0, 0, 5, 0);
            mainPanel.Name = "mainPanel";
            mainPanel.RowCount = 4;
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 33F));
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            mainPanel.Size = new Size(316, 117);
            mainPanel.TabIndex = 0;
            //
            // m_trainingLabel
            //
            m_trainingLabel.AutoSize = true;
            m_trainingLabel.Dock = DockStyle.Fill;
            m_trainingLabel.Location = new Point(3, 0);
            m_trainingLabel.MinimumSize = new Size(0, 21);
            m_trainingLabel.Name = "m_trainingLabel";
            m_trainingLabel.Padding = new Padding(4, 0, 0, 0);
            m_trainingLabel.Size = new Size(65, 28);
            m_trainingLabel.TabIndex = 10;
            m_trainingLabel.Text = "Training:";
            m_trainingLabel.TextAlign = ContentAlignment.MiddleLeft;
            //
            // m_infoLabel
            //
            m_infoLabel.AutoSize = true;
            mainPanel.SetColumnSpan(m_infoLabel, 3);
            m_infoLabel.Dock = DockStyle.Fill;
            m_infoLabel.ForeColor = SystemColors.GrayText;
            m_infoLabel.Location = new Point(74, 28);
            m_infoLabel.MinimumSize = new Size(0, 21);
            m_infoLabel.Name = "m_infoLabel";
            m_infoLabel.Size = new Size(239, 28);
            m_infoLabel.TabIndex = 10;
            m_infoLabel.Text = "Info Info";
            m_infoLabel.TextAlign = ContentAlignment.MiddleLeft;
            //
            // buttonLabelPanel
            //
            buttonLabelPanel.AutoSize = true;
            buttonLabelPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonLabelPanel.ColumnCount = 2;
            buttonLabelPanel.ColumnStyles.Add(new ColumnStyle());
            buttonLabelPanel.ColumnStyles.Add(new ColumnStyle());
            buttonLabelPanel.Controls.Add(m_trainingNameLabel, 0, 0);
            buttonLabelPanel.Controls.Add(m_trainingCreateNewButton, 1, 0);
            buttonLabelPanel.Dock = DockStyle.Fill;
            buttonLabelPanel.Location = new Point(71, 0);
            buttonLabelPanel.Margin = new Padding(0, 0, 0, 1);
            buttonLabelPanel.Name = "buttonLabelPanel";
            buttonLabelPanel.RowCount = 1;
            buttonLabelPanel.RowStyles.Add(new RowStyle());
            buttonLabelPanel.Size = new Size(176, 27);
            buttonLabelPanel.TabIndex = 0;
            //
            // m_trainingNameLabel
            //
            m_trainingNameLabel.AutoEllipsis = true;
            m_trainingNameLabel.BackColor = Color.FromArgb(250, 250, 250);
            m_trainingNameLabel.Dock = DockStyle.Fill;
            m_trainingNameLabel.Location = new Point(2, 4);
            m_trainingNameLabel.Margin = new Padding(2, 4, 2, 2);
            m_trainingNameLabel.MinimumSize = new Size(0, 21);
            m_trainingNameLabel.Name = "m_trainingNameLabel";
            m_trainingNameLabel.Size = new Size(79, 21);
            m_trainingNameLabel.TabIndex = 10;
            m_trainingNameLabel.Text = "Create Training";
            m_trainingNameLabel.TextAlign = ContentAlignment.MiddleCenter;
            m_trainingNameLabel.Paint += trainingNameLabel_Paint;
            //
            // StartTableLayyout
            //
            StartTableLayyout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            StartTableLayyout.ColumnCount = 4;
            StartTableLayyout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
            StartTableLayyout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60F));
            StartTableLayyout.ColumnStyles.Add(new ColumnStyle());
            StartTableLayyout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
            StartTableLayyout.Controls.Add(m_trainingCreateNewButton, 1, 0);
            StartTableLayyout.Controls.Add(m_openButton, 2, 0);
            StartTableLayyout.Dock = DockStyle.Fill;
            StartTableLayyout.Location = new Point(0, 0);
            StartTableLayyout.Name = "StartTableLayyout";
            StartTableLayyout.RowCount = 1;
            StartTableLayyout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            StartTableLayyout.Size = new Size(189, 89);
            StartTableLayyout.TabIndex = 3;
            //
            // m_trainingCreateNewButton
            //
            m_trainingCreateNewButton.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            m_trainingCreateNewButton.AutoSize = true;
            m_trainingCreateNewButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_trainingCreateNewButton.BackColor = SystemColors.Control;
            m_trainingCreateNewButton.Location = new Point(29, 32);
            m_trainingCreateNewButton.Margin = new Padding(0, 1, 0, 2);
            m_trainingCreateNewButton.MinimumSize = new Size(89, 0);
            m_trainingCreateNewButton.Name = "m_trainingCreateNewButton";
            m_trainingCreateNewButton.Size = new Size(89, 23);
            m_trainingCreateNewButton.TabIndex = 10;
            m_trainingCreateNewButton.Text = "Create Training...";
            m_trainingCreateNewButton.UseVisualStyleBackColor = false;
            m_trainingCreateNewButton.Click += CreateTraining_Click;
            //
            // m_openButton
            //
            m_openButton.Anchor = AnchorStyles.None;
            m_openButton.BackColor = SystemColors.Control;
            m_openButton.CanOverflow = false;
            m_openButton.Dock = DockStyle.None;
            m_openButton.GripStyle = ToolStripGripStyle.Hidden;
            m_openButton.Location = new Point(118, 32);
            m_openButton.Name = "m_openButton";
            m_openButton.Padding = new Padding(1, 0, 8, 0);
            m_openButton.RightToLeft = RightToLeft.No;
            m_openButton.Size = new Size(40, 25);
            m_openButton.TabIndex = 2;
            m_openButton.Text = "Load a Training";
            //
            // m_refreshbuttonPanel
            //
            m_refreshbuttonPanel.AutoSize = true;
            m_refreshbuttonPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_refreshbuttonPanel.ColumnCount = 1;
            m_refreshbuttonPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            m_refreshbuttonPanel.Controls.Add(refreshButton, 0, 0);
            m_refreshbuttonPanel.Dock = DockStyle.Fill;
            m_refreshbuttonPanel.Location = new Point(290, 3);
            m_refreshbuttonPanel.Name = "m_refreshbuttonPanel";
            m_refreshbuttonPanel.RowCount = 1;
            m_refreshbuttonPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 33F));
            m_refreshbuttonPanel.Size = new Size(23, 22);
            m_refreshbuttonPanel.TabIndex = 13;
            //
            // m_channelSelectionControl
            //
            m_channelSelectionControl.AutoSize = true;
            mainPanel.SetColumnSpan(m_channelSelectionControl, 4);
            m_channelSelectionControl.Dock = DockStyle.Fill;
            m_channelSelectionControl.Location = new Point(74, 59);
            m_channelSelectionControl.Name = "m_channelSelectionControl";
            m_channelSelectionControl.Padding = new Padding(0);
            m_channelSelectionControl.Margin = new Padding(0);
            m_channelSelectionControl.Size = new Size(239, 43);
            m_channelSelectionControl.TabIndex = 13;
            //
            // m_resultComboBox
            //
            mainPanel.SetColumnSpan(m_resultComboBox, 3);
            m_resultComboBox.Dock = DockStyle.Fill;
            m_resultComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_resultComboBox.FormattingEnabled = true;
            m_resultComboBox.Location = new Point(71, 92);
            m_resultComboBox.Margin = new Padding(0, 3, 11, 3);
            m_resultComboBox.Name = "m_resultComboBox";
            m_resultComboBox.Size = new Size(234, 21);
            m_resultComboBox.TabIndex = 19;
            m_resultComboBox.SelectedIndexChanged += ExportComboBox_SelectedIndexChanged;
            //
            // m_resultLabel
            //
            m_resultLabel.Dock = DockStyle.Fill;
            m_resultLabel.Location = new Point(3, 92);
            m_resultLabel.Margin = new Padding(3);
            m_resultLabel.MinimumSize = new Size(0, 21);
            m_resultLabel.Name = "m_resultLabel";
            m_resultLabel.Padding = new Padding(4, 0, 0, 0);
            m_resultLabel.Size = new Size(65, 22);
            m_resultLabel.TabIndex = 17;
            m_resultLabel.Text = "Result:";
            m_resultLabel.TextAlign = ContentAlignment.MiddleLeft;
            //
            // m_trainingPanel
            //
            m_trainingPanel.Location = new Point(0, 0);
            m_trainingPanel.Name = "m_trainingPanel";
            m_trainingPanel.Size = new Size(200, 100);
            m_trainingPanel.TabIndex = 0;
            //
            // m_openContextMenu
            //
            m_openContextMenu.Name = "m_addContextMenuStrip";
            m_openContextMenu.ShowImageMargin = false;
            m_openContextMenu.Size = new Size(36, 4);
            //
            // MLFilterControl
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(StartTableLayyout);
            Controls.Add(mainPanel);
            Name = "MLFilterControl";
            Size = new Size(316, 117);
            mainPanel.ResumeLayout(false);
            mainPanel.PerformLayout();
            buttonLabelPanel.ResumeLayout(false);
            m_refreshbuttonPanel.ResumeLayout(false);
            m_refreshbuttonPanel.PerformLayout();
            StartTableLayyout.ResumeLayout(false);
            StartTableLayyout.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label m_trainingLabel;
        private System.Windows.Forms.Label m_trainingNameLabel;

        private System.Windows.Forms.TableLayoutPanel mainPanel;

        private System.Windows.Forms.Panel m_trainingPanel;
        private System.Windows.Forms.Button m_trainingCreateNewButton;
        /// <summary>
        /// Exposed as OpenButton; its background follows the control's BackColor.
        /// </summary>
        private BrowserControls.PaletteSettingsToolStrip m_openButton;
        private System.Windows.Forms.TableLayoutPanel buttonLabelPanel;
        private System.Windows.Forms.ContextMenuStrip m_openContextMenu;


        private System.Windows.Forms.Label m_resultLabel;
        /// <summary>
        /// Holds Labeled Image followed by one probability entry per classifier class, in class
        /// order.
        /// </summary>
        private BrowserControls.ComboBoxLight m_resultComboBox;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button refreshButton;
        private System.Windows.Forms.TableLayoutPanel m_refreshbuttonPanel;
        /// <summary>
        /// Exposed as ScikitMultiChannelSelector. It is refreshed on width changes and on input
        /// changes.
        /// </summary>
        private ClassifierMultiChannelSelector m_channelSelectionControl;
        private System.Windows.Forms.TableLayoutPanel StartTableLayyout;
        private System.Windows.Forms.Label m_infoLabel;
    }
}
