/*
 * A WinForms settings panel for a pipeline operation that applies a loaded classifier
 * configuration and lets the user choose which result image the operation exports. The control
 * holds two layouts: a start layout with only the open button while no configuration is loaded,
 * and a main panel with the training name, an info line, the channel selector and the result combo
 * once one is loaded. UpdateTrainingPanelUI switches between these layouts. UpdateUIControls runs
 * on settings changes; it refreshes the channel selection and rebuilds the result list. The combo
 * handler writes ExportClass back to the operation with m_isUpdatingOperation set, so any
 * UpdateUIControls call made during that write returns early. A descriptor creates this control
 * for operations of the matching type.
 */
using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.classifier.model;
using calnera.analysis.classifier.operation.vigra;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.machinelearning.core;
using BrowserControls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TeltaTec.Resources;

namespace calnera.analysis.ui.classifier.imageML_deprecated
{
    public class IlastikFilterControl : IlastikBaseControl
    {
        private Label m_trainingLabel;
        private Label m_trainingNameLabel;
        private TableLayoutPanel mainPanel;
        private Panel m_trainingPanel;
        private PaletteSettingsToolStrip m_openButton;
        private TableLayoutPanel buttonLabelPanel;
        private ContextMenuStrip m_openContextMenu;
        private Label m_resultLabel;
        private ComboBoxLight m_resultComboBox;
        private ToolTip toolTip1;
        private IlastikMultiChannelSelector m_channelSelectionControl;
        private TableLayoutPanel StartTableLayyout;
        private Label m_infoLabel;

        // ********** Constructors ********** //

        public IlastikFilterControl()
        {
            InitializeComponent();    
            // The image list holds a single image, which is why ImageIndex 0 below refers to the
            // import icon.
            m_openButton.ImageList = new ImageList();
            m_openButton.ImageList.Images.Add(Images16.FileImport);
            m_openButton.SettingsButton.DropDownOpening += OpenButton_Click;
            m_openButton.SettingsButton.ImageIndex = 0;

            // Seeding the last width means the first GetPreferredSize call only re-lays out the
            // channel selector if the width has changed since construction.
            m_lastWidth = this.Width;
        }

        // ********** Properties ********** //

        public override IlastikMultiChannelSelector IlastikMultiChannelSelector => m_channelSelectionControl;

        public override PaletteSettingsToolStrip OpenButton => m_openButton;

        /// <summary>
        /// The preferred height is the sum of the main panel's row heights, and the width is taken
        /// from the proposal. With a configuration loaded the rows are 28 + 33 + 28 + 28 = 117.
        /// Before any configuration exists, the control reports a fixed 24-pixel strip.
        /// </summary>
        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
        {
            if (m_MLoperation?.Configuration == null)
            {
                return new Size(0, 24);
            }
            // A width change rewraps the channel selector before the heights are summed.
            if (m_lastWidth != this.Width)
            {
                m_channelSelectionControl.UpdateChannelSelection(false);
                m_lastWidth = this.Width;
            }
            var width = 0.0f;
            foreach (RowStyle style in mainPanel.RowStyles)
            {
                width += style.Height;
            }
            
            return new Size(proposedSize.Width, (int)width);
        }

        public override void InitializeOperation()
        {
            SettingsControlGeneralInitializations.ConnectInputPort(
                m_operation.InputPorts[0], 1, 0);
        }

        /// <summary>
        /// Returns early while this control itself is writing to the operation, so a write it
        /// triggers does not rebuild the combo under its own handler.
        /// </summary>
        public override void UpdateUIControls(SettingsControlChanges changes)
        {
            if (m_operation == null || m_isUpdatingOperation)
            {
                return;
            }

            // Channel matching is deferred until the primary input is connected, then runs once
            // because the flag is cleared.
            if (m_performChannelMatchWhenConnected
                && m_operation.GetPrimaryInputPort().IsConnected)
            {
                m_channelSelectionControl.PerformChannelMatching();
                m_performChannelMatchWhenConnected = false;
            }

            // The result list is rebuilt before the switch, so every change kind sees current
            // class names.
            UpdateConfiguration();

            switch (changes)
            {
                case SettingsControlChanges.GlobalContext:
                    {
                        // A global context change also passes a pipeline change to the selector
                        // before its selection is refreshed.
                        m_channelSelectionControl.OnPipelineChanged(null, null);
                        m_channelSelectionControl.UpdateChannelSelection(false);
                        break;
                    }
                case SettingsControlChanges.Index:
                    m_channelSelectionControl.UpdateChannelSelection(false);
                    break;
                case SettingsControlChanges.UserThroughUI:
                    m_channelSelectionControl.UpdateChannelSelection(false);
                    break;
            }
            IlastikFilterOperation op = m_operation as IlastikFilterOperation;

            if (op != null)
            {
                // ExportClass -1 maps to combo index 0 ("Labeled Image"), and class k maps to
                // index k + 1. An index that is out of range leaves the current selection
                // unchanged here.
                int v = op.ExportClass < 0 ? 0 : op.ExportClass + 1;
                if (v < m_resultComboBox.Items.Count)
                    m_resultComboBox.SelectedIndex = v;
            }
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            // Keeps the tool strip background matched to the control instead of its designer
            // color.
            m_openButton.BackColor = this.BackColor;
        }

        private void UpdateConfiguration()
        {
            if (m_operation == null || m_operation.Pipeline == null) return;

            // Without a configuration, the combo keeps its previous items.
            VigraConfiguration vc = m_MLoperation.Configuration;
            if (vc == null) 
                return;
                        
            // Rebuilding the items clears the selection; the handler is detached meanwhile so
            // ExportClass keeps its value, and the selection restored below has to come after the
            // items are filled.
            m_resultComboBox.SelectedIndexChanged -= ExportComboBox_SelectedIndexChanged;
            m_resultComboBox.Items.Clear();
            m_resultComboBox.Items.Add("Labeled Image");

            MLTrainingClass[] classes = vc?.Classifier?.Classes;

            if (classes != null && classes.Length > 0)
            {
                // There is one entry per class, in class order. For example, classes A and B give
                // items "Labeled Image", "Probability Image (A)", "Probability Image (B)", so
                // ExportClass 1 selects index 2.
                var resultClasses = classes.Select(cls => $"Probability Image ({cls.Name})").ToArray();
                m_resultComboBox.Items.AddRange(resultClasses);
            }
            // The handler is attached again before the selection is restored, so a selection
            // change made below runs through ExportComboBox_SelectedIndexChanged. On the fallback
            // to index 0, that writes ExportClass = -1.
            m_resultComboBox.SelectedIndexChanged += ExportComboBox_SelectedIndexChanged;
            IlastikFilterOperation op = m_operation as IlastikFilterOperation;

            if (op != null)
            {
                int v = op.ExportClass < 0 ? 0 : op.ExportClass + 1;
                if (v < m_resultComboBox.Items.Count)
                    m_resultComboBox.SelectedIndex = v;
                else
                    m_resultComboBox.SelectedIndex = 0;
            }

        }

        /// <summary>
        /// A non-null configuration shows the main panel filled from it, while null returns to the
        /// start layout with the detail rows collapsed.
        /// </summary>
        protected override void UpdateTrainingPanelUI(VigraConfiguration configuration = null)
        {
            //adding or removing table layout for training label
            if (configuration != null)
            {
                StartTableLayyout.Visible = false;
                mainPanel.Visible = true;

                m_trainingNameLabel.Text = configuration.Name;
                m_trainingNameLabel.BackColor = Color.FromArgb(255, 250, 250, 250);

                m_trainingLabel.Visible = true;
                m_infoLabel.Visible = true;
                m_trainingNameLabel.Visible = true;
                mainPanel.SetColumnSpan(buttonLabelPanel, 3);
                buttonLabelPanel.SetColumnSpan(m_trainingNameLabel, 2);

                // For example, 3 channels, Use3DFeatures false and FeatureZoom 0.5 give "3
                // channel, 2D features, 50% scaling".
                string infoString = configuration.Channels.Count().ToString() + " channel, ";
                if (configuration.Use3DFeatures)
                {
                    infoString += "3D features, ";
                }
                else
                {
                    infoString += "2D features, ";
                }

                infoString += (configuration.FeatureZoom * 100).ToString() + "% scaling";
                m_infoLabel.Text = infoString;

                m_trainingNameLabel.TextAlign = ContentAlignment.MiddleLeft;
                m_openButton.Anchor = AnchorStyles.None;
                m_drawBorder = false;

                // Column 1 takes all remaining width, so the name label and the combo stretch
                // while the label columns fit their text.
                this.mainPanel.ColumnStyles[0].SizeType = SizeType.AutoSize;
                this.mainPanel.ColumnStyles[1].SizeType = SizeType.Percent;
                this.mainPanel.ColumnStyles[1].Width = 100;
                this.mainPanel.ColumnStyles[2].SizeType = SizeType.AutoSize;
                this.mainPanel.ColumnStyles[3].SizeType = SizeType.AutoSize;

                m_infoLabel.Visible = true;
                m_channelSelectionControl.Visible = true;
                m_resultComboBox.Visible = true;
                m_resultLabel.Visible = true;

                // These rows restore the heights that the empty layout set to zero, which
                // GetPreferredSize then sums.
                this.mainPanel.RowStyles[1] = new RowStyle(SizeType.Absolute, 33);
                this.mainPanel.RowStyles[2] = new RowStyle(SizeType.Absolute, 28);
            }
            else
            {
                StartTableLayyout.Visible = true;
                mainPanel.Visible = false;

                m_trainingLabel.Visible = false;
                m_infoLabel.Visible = false;
                m_trainingNameLabel.Visible = false;
                mainPanel.SetColumnSpan(buttonLabelPanel, 1);
                buttonLabelPanel.SetColumnSpan(m_trainingNameLabel, 1);
                m_openButton.Anchor = AnchorStyles.Left;
                m_drawBorder = true;

                this.mainPanel.ColumnStyles[0].SizeType = SizeType.Percent;
                this.mainPanel.ColumnStyles[0].Width = 30;
                this.mainPanel.ColumnStyles[1].SizeType = SizeType.Percent;
                this.mainPanel.ColumnStyles[1].Width = 40;
                this.mainPanel.ColumnStyles[2].SizeType = SizeType.Percent;
                this.mainPanel.ColumnStyles[2].Width = 30;
                this.mainPanel.ColumnStyles[3].SizeType = SizeType.AutoSize;

                m_channelSelectionControl.Visible = false;
                m_resultComboBox.Visible = false;
                m_resultLabel.Visible = false;

                // Rows with zero height drop out of the GetPreferredSize sum.
                this.mainPanel.RowStyles[1] = new RowStyle(SizeType.Absolute, 0);
                this.mainPanel.RowStyles[2] = new RowStyle(SizeType.Absolute, 0);

            }
        }

        /// <summary>
        /// The border is drawn around the name label only while m_drawBorder is set, which happens
        /// only in the empty layout.
        /// </summary>
        private void trainingNameLabel_Paint(object sender, PaintEventArgs e)
        {
            // The variable drawBorder determines if we even want to draw the border at all
            if (m_drawBorder)
            {
                ControlPaint.DrawBorder(e.Graphics, m_trainingNameLabel.DisplayRectangle,
                                        SystemColors.ControlDark, ButtonBorderStyle.Solid);
            }
        }

        private void ExportComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_operation == null)
                return;

            m_isUpdatingOperation = true;

            if (m_operation is IlastikFilterOperation op)
            {
                // This reverses the mapping used in UpdateConfiguration: index 0 gives -1 for the
                // labeled image, and index k gives class k - 1.
                int v = m_resultComboBox.SelectedIndex - 1;
                op.ExportClass = v;
            }

            // The flag is cleared before the preview refresh, so updates caused by the preview are
            // handled normally.
            m_isUpdatingOperation = false;
            // Update preview
            m_preview?.Update();
        }

        /// <summary>
        /// This container owns the context menu and the tool tip, which are disposed together in
        /// Dispose.
        /// </summary>
        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The main panel is a 4 by 4 grid: row 0 holds the training label and the name panel, row
        /// 1 the info line, row 2 the channel selector spanning all columns, and row 3 the result
        /// label and combo. The start layout centers the open button in its column between
        /// percentage columns. Both layouts are docked to fill the control, and their visibility
        /// decides which one is shown.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            mainPanel = new TableLayoutPanel();
            m_trainingLabel = new Label();
            m_infoLabel = new Label();
            buttonLabelPanel = new TableLayoutPanel();
            m_trainingNameLabel = new Label();
            m_openButton = new PaletteSettingsToolStrip();
            StartTableLayyout = new TableLayoutPanel();
            m_channelSelectionControl = new IlastikMultiChannelSelector();
            m_resultComboBox = new ComboBoxLight();
            m_resultLabel = new Label();
            m_trainingPanel = new Panel();
            m_openContextMenu = new ContextMenuStrip(components);
            toolTip1 = new ToolTip(components);
            mainPanel.SuspendLayout();
            buttonLabelPanel.SuspendLayout();
            StartTableLayyout.SuspendLayout();
            SuspendLayout();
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
            mainPanel.Controls.Add(m_channelSelectionControl, 0, 2);
            mainPanel.Controls.Add(m_resultComboBox, 1, 3);
            mainPanel.Controls.Add(m_resultLabel, 0, 3);
            mainPanel.Dock = DockStyle.Fill;
            mainPanel.Location = new System.Drawing.Point(0, 0);
            mainPanel.Margin = new Padding(0, 0, 5, 0);
            mainPanel.Name = "mainPanel";
            mainPanel.RowCount = 4;
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 33F));
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            mainPanel.Size = new System.Drawing.Size(316, 117);
            mainPanel.TabIndex = 0;
            // 
            // m_trainingLabel
            // 
            m_trainingLabel.AutoSize = true;
            m_trainingLabel.Dock = DockStyle.Fill;
            m_trainingLabel.Location = new System.Drawing.Point(3, 0);
            m_trainingLabel.MinimumSize = new System.Drawing.Size(0, 21);
            m_trainingLabel.Name = "m_trainingLabel";
            m_trainingLabel.Padding = new Padding(4, 0, 0, 0);
            m_trainingLabel.Size = new System.Drawing.Size(65, 28);
            m_trainingLabel.TabIndex = 10;
            m_trainingLabel.Text = "Training:";
            m_trainingLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // infoLabel
            // 
            m_infoLabel.AutoSize = true;
            mainPanel.SetColumnSpan(m_infoLabel, 3);
            m_infoLabel.Dock = DockStyle.Fill;
            m_infoLabel.ForeColor = SystemColors.GrayText;
            m_infoLabel.Location = new System.Drawing.Point(74, 28);
            m_infoLabel.MinimumSize = new System.Drawing.Size(0, 21);
            m_infoLabel.Name = "m_infoLabel";
            m_infoLabel.Size = new System.Drawing.Size(239, 28);
            m_infoLabel.TabIndex = 10;
            m_infoLabel.Text = "Info Info";
            m_infoLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panel
            // 
            buttonLabelPanel.AutoSize = true;
            buttonLabelPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonLabelPanel.ColumnCount = 1;
            buttonLabelPanel.ColumnStyles.Add(new ColumnStyle());
            buttonLabelPanel.Controls.Add(m_trainingNameLabel, 0, 0);
            buttonLabelPanel.Dock = DockStyle.Fill;
            buttonLabelPanel.Location = new System.Drawing.Point(71, 0);
            buttonLabelPanel.Margin = new Padding(0, 0, 0, 1);
            buttonLabelPanel.Name = "buttonLabelPanel";
            buttonLabelPanel.RowCount = 1;
            buttonLabelPanel.RowStyles.Add(new RowStyle());
            buttonLabelPanel.Size = new System.Drawing.Size(176, 27);
            buttonLabelPanel.TabIndex = 0;
            mainPanel.SetColumnSpan(buttonLabelPanel, 3);
            // 
            // trainingNameLabel
            // 
            m_trainingNameLabel.AutoEllipsis = true;
            m_trainingNameLabel.BackColor = Color.FromArgb(250, 250, 250);
            m_trainingNameLabel.Dock = DockStyle.Fill;
            m_trainingNameLabel.Location = new System.Drawing.Point(2, 4);
            m_trainingNameLabel.Margin = new Padding(2, 4, 2, 2);
            m_trainingNameLabel.MinimumSize = new System.Drawing.Size(0, 21);
            m_trainingNameLabel.Name = "m_trainingNameLabel";
            m_trainingNameLabel.Size = new System.Drawing.Size(79, 21);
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
            StartTableLayyout.Controls.Add(m_openButton, 2, 0);
            StartTableLayyout.Dock = DockStyle.Fill;
            StartTableLayyout.Location = new System.Drawing.Point(0, 0);
            StartTableLayyout.Name = "StartTableLayyout";
            StartTableLayyout.RowCount = 1;
            StartTableLayyout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            StartTableLayyout.Size = new System.Drawing.Size(189, 89);
            StartTableLayyout.TabIndex = 3;
            // 
            // m_openButton
            // 
            m_openButton.Anchor = AnchorStyles.None;
            m_openButton.BackColor = SystemColors.Control;
            m_openButton.CanOverflow = false;
            m_openButton.Dock = DockStyle.None;
            m_openButton.GripStyle = ToolStripGripStyle.Hidden;
            m_openButton.Location = new System.Drawing.Point(118, 32);
            m_openButton.Name = "m_openButton";
            m_openButton.Padding = new Padding(1, 0, 8, 0);
            m_openButton.RightToLeft = RightToLeft.No;
            m_openButton.Size = new System.Drawing.Size(40, 25);
            m_openButton.TabIndex = 2;
            m_openButton.Text = "Load a Training";
            // 
            // m_channelSelectionControl
            // 
            m_channelSelectionControl.AutoSize = true;
            mainPanel.SetColumnSpan(m_channelSelectionControl, 4);
            m_channelSelectionControl.Dock = DockStyle.Fill;
            m_channelSelectionControl.Location = new System.Drawing.Point(74, 59);
            m_channelSelectionControl.Name = "m_channelSelectionControl";
            m_channelSelectionControl.Padding = new Padding(0);
            m_channelSelectionControl.Margin = new Padding(0);
            m_channelSelectionControl.Size = new System.Drawing.Size(239, 43);
            m_channelSelectionControl.TabIndex = 13;
            // 
            // m_resultComboBox
            // 
            mainPanel.SetColumnSpan(m_resultComboBox, 3);
            m_resultComboBox.Dock = DockStyle.Fill;
            m_resultComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_resultComboBox.FormattingEnabled = true;
            m_resultComboBox.Location = new System.Drawing.Point(71, 92);
            m_resultComboBox.Margin = new Padding(0, 3, 11, 3);
            m_resultComboBox.Name = "m_resultComboBox";
            m_resultComboBox.Size = new System.Drawing.Size(234, 21);
            m_resultComboBox.TabIndex = 19;
            m_resultComboBox.SelectedIndexChanged += ExportComboBox_SelectedIndexChanged;
            // 
            // m_resultLabel
            // 
            m_resultLabel.Dock = DockStyle.Fill;
            m_resultLabel.Location = new System.Drawing.Point(3, 92);
            m_resultLabel.Margin = new Padding(3);
            m_resultLabel.MinimumSize = new System.Drawing.Size(0, 21);
            m_resultLabel.Name = "m_resultLabel";
            m_resultLabel.Padding = new Padding(4, 0, 0, 0);
            m_resultLabel.Size = new System.Drawing.Size(65, 22);
            m_resultLabel.TabIndex = 17;
            m_resultLabel.Text = "Result:";
            m_resultLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // m_trainingPanel
            // 
            m_trainingPanel.Location = new System.Drawing.Point(0, 0);
            m_trainingPanel.Name = "m_trainingPanel";
            m_trainingPanel.Size = new System.Drawing.Size(200, 100);
            m_trainingPanel.TabIndex = 0;
            // 
            // m_openContextMenu
            // 
            m_openContextMenu.Name = "m_addContextMenuStrip";
            m_openContextMenu.ShowImageMargin = false;
            m_openContextMenu.Size = new System.Drawing.Size(36, 4);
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
            Size = new System.Drawing.Size(316, 117);
            mainPanel.ResumeLayout(false);
            mainPanel.PerformLayout();
            buttonLabelPanel.ResumeLayout(false);
            StartTableLayyout.ResumeLayout(false);
            StartTableLayyout.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }

    /// <summary>
    /// Pairs the operation id with this control and gives each created control a serializer model.
    /// </summary>
    class IlastikFilterControlDescriptor : OperationSettingsDescriptor
    {
        public override Control CreateSettingsControl(Experiment experiment, Operation operation)
        {
            String action = "machinelearning.actions.ShowTrainigPanel";

            // The model wraps a VigraConfigSerializer together with the action string above.
            IUIAdapter<ISerializer> model = new IUIAdapter<ISerializer>(
                new VigraConfigSerializer(),
                action);

            IlastikFilterOperation settingsOperation = operation as IlastikFilterOperation;
            // Operations of any other type get no control.
            if (settingsOperation != null)
            {
                IlastikFilterControl control = new IlastikFilterControl();
                control.SetOperation(experiment, settingsOperation, model);
                return control;
            }
            else
            {
                return null;
            }
        }

        public override bool SupportsOperation(string descriptorId)
        {
            // Only this exact id is matched; the comparison is ordinal and case-sensitive.
            return descriptorId == "calnera.analysis.filter.Ilastik";
        }
    }

}
