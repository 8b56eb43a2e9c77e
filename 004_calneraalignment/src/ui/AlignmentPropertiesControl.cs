/*
 * A WinForms control that edits an AlignmentProblem: two text boxes set its maximum horizontal and
 * vertical correction, and two drop-downs list every registered algorithm and optimizer. Choosing
 * an entry creates a new instance from its descriptor, assigns it to the problem and shows that
 * descriptor's settings control in the panel below. Text edits are parsed on each change and
 * written to the problem only when they are in range; otherwise the box turns light coral.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BrowserControls;
using calnera.alignment.core;

namespace calnera.alignment.ui {
    public class AlignmentPropertiesControl : UserControl {

        public AlignmentPropertiesControl(AlignmentProblem alignmentProblem) {
            m_alignmentProblem = alignmentProblem;
            InitializeComponent();

            // init HCorrectionRange
            MaxHCorrectionRange = Int32.MaxValue;
            // Both ranges start unbounded, so at construction only a negative stored correction
            // counts as out of range.
            MaxVCorrectionRange = Int32.MaxValue;
            // Setting the boxes' Text raises TextChanged, so the handlers parse the shown values
            // and write them back to the problem.
            updateAdjustControls();

            // setup algorithms
            AlgorithmDescriptor currentAlgorithm = m_alignmentProblem.Algorithm != null ? m_alignmentProblem.Algorithm.Descriptor : null;
            // The entry whose descriptor equals the problem's current one is selected, which runs
            // handleAlgorithmSelected and replaces the problem's algorithm with a fresh instance
            // of that descriptor.
            foreach (AlgorithmDescriptor descriptor in AlignmentCore.AlignmentRegistry.AllAlgorithms) {
                m_algorithmList.Items.Add((object)new AlgorithmWrapper(descriptor));
                if (descriptor == currentAlgorithm) {
                    int index = m_algorithmList.Items.Count - 1;
                    m_algorithmList.SelectedIndex = index;
                }
            }

            // setup optimizers
            OptimizerDescriptor currentOptimizer = m_alignmentProblem.Optimizer != null ? m_alignmentProblem.Optimizer.Descriptor : null;
            foreach (OptimizerDescriptor descriptor in AlignmentCore.AlignmentRegistry.AllOptimizers) {
                m_optimizerList.Items.Add((object)new OptimizerWrapper(descriptor));
                if (descriptor == currentOptimizer) {
                    int index = m_optimizerList.Items.Count - 1;
                    m_optimizerList.SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// The range checks here reject only values above the range, while the text handlers also
        /// reject a value equal to it. With a range of 50, a stored width of 50 passes here, but
        /// typing 50 colors the box.
        /// </summary>
        public void updateAdjustControls() {
            m_hMaxAdjust.Text = m_alignmentProblem.MaxCorrection.Width.ToString();
            m_vMaxAdjust.Text = m_alignmentProblem.MaxCorrection.Height.ToString();
            // The text is filled before clamping, so an out-of-range box keeps showing the old
            // value while the problem holds the clamped one; the color marks that mismatch.
            if (m_alignmentProblem.MaxCorrectionWidth < 0 || m_alignmentProblem.MaxCorrectionWidth > MaxHCorrectionRange) {
                m_hMaxAdjust.BackColor = Color.LightCoral;
                m_alignmentProblem.MaxCorrectionWidth = MaxHCorrectionRange;
            }
            if (m_alignmentProblem.MaxCorrectionHeight < 0 || m_alignmentProblem.MaxCorrectionHeight > MaxVCorrectionRange) {
                m_vMaxAdjust.BackColor = Color.LightCoral;
                m_alignmentProblem.MaxCorrectionHeight = MaxVCorrectionRange;
            }
        }


        /// <summary>
        /// The setter only stores the bound; call updateAdjustControls afterwards to recheck the
        /// current values against it.
        /// </summary>
        public int MaxHCorrectionRange {
            get => maxHCorrectionRange;
            set => maxHCorrectionRange = value;
        }

        public int MaxVCorrectionRange {
            get => maxVCorrectionRange;
            set => maxVCorrectionRange = value;
        }

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Event handling

        /// <summary>
        /// The panel is cleared first, so a selection that is not an AlgorithmWrapper leaves no
        /// stale settings control. Each selection discards any previously configured instance.
        /// </summary>
        private void handleAlgorithmSelected(object sender, EventArgs e) {
            m_algorithmPanel.Controls.Clear();
            if (!(m_algorithmList.SelectedItem is AlgorithmWrapper wrapper))
                return;

            AlignmentAlgorithm algorithm = wrapper.Descriptor.CreateInstance();
            m_alignmentProblem.Algorithm = algorithm;
            // A descriptor may return no settings control, in which case the panel stays empty.
            Control settingsControl = wrapper.Descriptor.CreateSettingsControl(algorithm);
            if (settingsControl != null) {
                settingsControl.Dock = DockStyle.Fill;
                m_algorithmPanel.Controls.Add(settingsControl);
            }
        }

        /// <summary>
        /// Mirrors handleAlgorithmSelected for the optimizer list and panel.
        /// </summary>
        private void handleOptimizerSelected(object sender, EventArgs e) {
            m_optimizerPanel.Controls.Clear();
            if (!(m_optimizerList.SelectedItem is OptimizerWrapper wrapper))
                return;

            AlignmentOptimizer optimizer = wrapper.Descriptor.CreateInstance();
            m_alignmentProblem.Optimizer = optimizer;
            Control settingsControl = wrapper.Descriptor.CreateSettingsControl(optimizer);
            if (settingsControl != null) {
                settingsControl.Dock = DockStyle.Fill;
                m_optimizerPanel.Controls.Add(settingsControl);
            }
        }


        /// <summary>
        /// Accepts 0 up to MaxHCorrectionRange - 1. With a range of 100, "99" is stored and the
        /// color is reset, while "100", "-1" or "abc" turn the box light coral and leave the
        /// problem unchanged.
        /// </summary>
        private void handleHMaxChanged(object sender, EventArgs e) {
            if (int.TryParse(m_hMaxAdjust.Text, out int result) && result >= 0 && result < MaxHCorrectionRange) {
                m_alignmentProblem.MaxCorrectionWidth = result;
                m_hMaxAdjust.ResetBackColor();
            } else {
                m_hMaxAdjust.BackColor = Color.LightCoral;
            }
        }


        /// <summary>
        /// Same rule as handleHMaxChanged, applied to the vertical bound and the problem's height.
        /// </summary>
        private void handleVMaxChanged(object sender, EventArgs e) {
            if (int.TryParse(m_vMaxAdjust.Text, out int result) && result >= 0 && result < MaxVCorrectionRange) {
                m_alignmentProblem.MaxCorrectionHeight = result;
                m_vMaxAdjust.ResetBackColor();
            } else {
                m_vMaxAdjust.BackColor = Color.LightCoral;
            }
        }


        /// <summary>
        /// Each text box is given "30" before its TextChanged subscription is made, so that default
        /// never reaches the problem.
        /// </summary>
        private void InitializeComponent() {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.commonGroup = new GroupBox();
            this.settingsPanel = new TableLayoutPanel();
            this.hMaxAdjust = new Label();
            this.m_hMaxAdjust = new TextBox();
            this.vMaxAdjust = new Label();
            this.m_vMaxAdjust = new TextBox();
            this.algorithmGroup = new GroupBox();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.m_algorithmList = new SafeComboBox();
            this.m_algorithmPanel = new Panel();
            this.optimizerGroup = new GroupBox();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.m_optimizerList = new SafeComboBox();
            this.m_optimizerPanel = new Panel();
            tableLayoutPanel1.SuspendLayout();
            commonGroup.SuspendLayout();
            settingsPanel.SuspendLayout();
            algorithmGroup.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            optimizerGroup.SuspendLayout();
            tableLayoutPanel3.SuspendLayout();
            SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            tableLayoutPanel1.Controls.Add(commonGroup, 0, 0);
            tableLayoutPanel1.Controls.Add(algorithmGroup, 0, 1);
            tableLayoutPanel1.Controls.Add(optimizerGroup, 1, 1);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.Padding = new Padding(15, 10, 15, 8);
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
            tableLayoutPanel1.Size = new Size(595, 361);
            tableLayoutPanel1.TabIndex = 0;
            // 
            // commonGroup
            // 
            commonGroup.AutoSize = true;
            tableLayoutPanel1.SetColumnSpan(commonGroup, 2);
            commonGroup.Controls.Add(settingsPanel);
            commonGroup.Dock = DockStyle.Fill;
            commonGroup.Location = new Point(18, 13);
            commonGroup.Name = "commonGroup";
            commonGroup.Padding = new Padding(8, 3, 8, 8);
            commonGroup.Size = new Size(559, 50);
            commonGroup.TabIndex = 0;
            commonGroup.TabStop = false;
            commonGroup.Text = "Common settings";
            // 
            // settingsPanel
            // 
            settingsPanel.AutoSize = true;
            settingsPanel.ColumnCount = 4;
            settingsPanel.ColumnStyles.Add(new ColumnStyle());
            settingsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            settingsPanel.ColumnStyles.Add(new ColumnStyle());
            settingsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            settingsPanel.Controls.Add(hMaxAdjust, 0, 0);
            settingsPanel.Controls.Add(m_hMaxAdjust, 1, 0);
            settingsPanel.Controls.Add(vMaxAdjust, 2, 0);
            settingsPanel.Controls.Add(m_vMaxAdjust, 3, 0);
            settingsPanel.Dock = DockStyle.Fill;
            settingsPanel.Location = new Point(8, 16);
            settingsPanel.Name = "settingsPanel";
            settingsPanel.RowCount = 1;
            settingsPanel.RowStyles.Add(new RowStyle());
            settingsPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
            settingsPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
            settingsPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
            settingsPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
            settingsPanel.Size = new Size(543, 26);
            settingsPanel.TabIndex = 6;
            // 
            // hMaxAdjust
            // 
            hMaxAdjust.Anchor = AnchorStyles.Left;
            hMaxAdjust.AutoSize = true;
            hMaxAdjust.Location = new Point(3, 6);
            hMaxAdjust.Name = "hMaxAdjust";
            hMaxAdjust.Size = new Size(129, 13);
            hMaxAdjust.TabIndex = 0;
            hMaxAdjust.Text = "Max horizontal adjustment";
            // 
            // m_hMaxAdjust
            // 
            m_hMaxAdjust.Location = new Point(138, 3);
            m_hMaxAdjust.Name = "m_hMaxAdjust";
            m_hMaxAdjust.Size = new Size(100, 20);
            m_hMaxAdjust.TabIndex = 1;
            m_hMaxAdjust.Text = "30";
            m_hMaxAdjust.TextAlign = HorizontalAlignment.Right;
            m_hMaxAdjust.TextChanged += handleHMaxChanged;
            // 
            // vMaxAdjust
            // 
            vMaxAdjust.Anchor = AnchorStyles.Left;
            vMaxAdjust.AutoSize = true;
            vMaxAdjust.Location = new Point(280, 6);
            vMaxAdjust.Name = "vMaxAdjust";
            vMaxAdjust.Size = new Size(118, 13);
            vMaxAdjust.TabIndex = 0;
            vMaxAdjust.Text = "Max vertical adjustment";
            // 
            // m_vMaxAdjust
            // 
            m_vMaxAdjust.Location = new Point(404, 3);
            m_vMaxAdjust.Name = "m_vMaxAdjust";
            m_vMaxAdjust.Size = new Size(100, 20);
            m_vMaxAdjust.TabIndex = 1;
            m_vMaxAdjust.Text = "30";
            m_vMaxAdjust.TextAlign = HorizontalAlignment.Right;
            m_vMaxAdjust.TextChanged += handleVMaxChanged;
            // 
            // algorithmGroup
            // 
            algorithmGroup.AutoSize = true;
            algorithmGroup.Controls.Add(tableLayoutPanel2);
            algorithmGroup.Dock = DockStyle.Fill;
            algorithmGroup.Location = new Point(18, 69);
            algorithmGroup.Margin = new Padding(3, 3, 8, 3);
            algorithmGroup.Name = "algorithmGroup";
            algorithmGroup.Padding = new Padding(8, 3, 8, 8);
            algorithmGroup.Size = new Size(271, 281);
            algorithmGroup.TabIndex = 1;
            algorithmGroup.TabStop = false;
            algorithmGroup.Text = "Algorithm";
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.ColumnCount = 1;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutPanel2.Controls.Add(m_algorithmList, 0, 0);
            tableLayoutPanel2.Controls.Add(m_algorithmPanel, 0, 1);
            tableLayoutPanel2.Dock = DockStyle.Fill;
            tableLayoutPanel2.Location = new Point(8, 16);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 2;
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel2.Size = new Size(255, 257);
            tableLayoutPanel2.TabIndex = 0;
            // 
            // m_algorithmList
            // 
            m_algorithmList.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_algorithmList.DropDownStyle = ComboBoxStyle.DropDownList;
            m_algorithmList.FormattingEnabled = true;
            m_algorithmList.Location = new Point(3, 3);
            m_algorithmList.Name = "m_algorithmList";
            m_algorithmList.Size = new Size(249, 21);
            m_algorithmList.TabIndex = 0;
            m_algorithmList.SelectedIndexChanged += handleAlgorithmSelected;
            // 
            // m_algorithmPanel
            // 
            m_algorithmPanel.AutoScroll = true;
            m_algorithmPanel.Dock = DockStyle.Fill;
            m_algorithmPanel.Location = new Point(3, 30);
            m_algorithmPanel.Name = "m_algorithmPanel";
            m_algorithmPanel.Size = new Size(249, 224);
            m_algorithmPanel.TabIndex = 1;
            // 
            // optimizerGroup
            // 
            optimizerGroup.AutoSize = true;
            optimizerGroup.Controls.Add(tableLayoutPanel3);
            optimizerGroup.Dock = DockStyle.Fill;
            optimizerGroup.Location = new Point(305, 69);
            optimizerGroup.Margin = new Padding(8, 3, 3, 3);
            optimizerGroup.Name = "optimizerGroup";
            optimizerGroup.Padding = new Padding(8, 3, 8, 8);
            optimizerGroup.Size = new Size(272, 281);
            optimizerGroup.TabIndex = 1;
            optimizerGroup.TabStop = false;
            optimizerGroup.Text = "Optimizer";
            // 
            // tableLayoutPanel3
            // 
            tableLayoutPanel3.ColumnCount = 1;
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutPanel3.Controls.Add(m_optimizerList, 0, 0);
            tableLayoutPanel3.Controls.Add(m_optimizerPanel, 0, 1);
            tableLayoutPanel3.Dock = DockStyle.Fill;
            tableLayoutPanel3.Location = new Point(8, 16);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            tableLayoutPanel3.RowCount = 2;
            tableLayoutPanel3.RowStyles.Add(new RowStyle());
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel3.Size = new Size(256, 257);
            tableLayoutPanel3.TabIndex = 0;
            // 
            // m_optimizerList
            // 
            m_optimizerList.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_optimizerList.DropDownStyle = ComboBoxStyle.DropDownList;
            m_optimizerList.FormattingEnabled = true;
            m_optimizerList.Location = new Point(3, 3);
            m_optimizerList.Name = "m_optimizerList";
            m_optimizerList.Size = new Size(250, 21);
            m_optimizerList.TabIndex = 0;
            m_optimizerList.SelectedIndexChanged += handleOptimizerSelected;
            // 
            // m_optimizerPanel
            // 
            m_optimizerPanel.AutoScroll = true;
            m_optimizerPanel.Dock = DockStyle.Fill;
            m_optimizerPanel.Location = new Point(3, 30);
            m_optimizerPanel.Name = "m_optimizerPanel";
            m_optimizerPanel.Size = new Size(250, 224);
            m_optimizerPanel.TabIndex = 1;
            // 
            // AlignmentPropertiesControl
            // 
            Controls.Add(tableLayoutPanel1);
            Name = "AlignmentPropertiesControl";
            Size = new Size(595, 361);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            commonGroup.ResumeLayout(false);
            commonGroup.PerformLayout();
            settingsPanel.ResumeLayout(false);
            settingsPanel.PerformLayout();
            algorithmGroup.ResumeLayout(false);
            tableLayoutPanel2.ResumeLayout(false);
            optimizerGroup.ResumeLayout(false);
            tableLayoutPanel3.ResumeLayout(false);
            ResumeLayout(false);

        }

        #endregion

        #region Private members
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel settingsPanel;
        private Label hMaxAdjust;
        private TextBox m_hMaxAdjust;

        /// <summary>
        /// Upper bound for horizontal input, set to Int32.MaxValue by the constructor.
        /// </summary>
        private int maxHCorrectionRange;
        private Label vMaxAdjust;
        private TextBox m_vMaxAdjust;

        private int maxVCorrectionRange;
        /// <summary>
        /// The problem being edited; both handler pairs write into it directly.
        /// </summary>
        private AlignmentProblem m_alignmentProblem;
        private TableLayoutPanel tableLayoutPanel1;
        private GroupBox commonGroup;
        private GroupBox algorithmGroup;
        private GroupBox optimizerGroup;
        private TableLayoutPanel tableLayoutPanel2;
        private SafeComboBox m_algorithmList;
        private TableLayoutPanel tableLayoutPanel3;
        private SafeComboBox m_optimizerList;
        private Panel m_algorithmPanel;
        private Panel m_optimizerPanel;

        /// <summary>
        /// List item for an algorithm; ToString returns the descriptor's Name as the text shown in
        /// the drop-down.
        /// </summary>
        private class AlgorithmWrapper {
            private AlgorithmDescriptor m_descr;

            public AlgorithmWrapper(AlgorithmDescriptor descr) {
                m_descr = descr;
            }

            public override string ToString() {
                return m_descr.Name;
            }

            public AlgorithmDescriptor Descriptor => m_descr;
        }
        #endregion

        /// <summary>
        /// List item for an optimizer; ToString returns the descriptor's Name for display, and
        /// Descriptor is read back by handleOptimizerSelected.
        /// </summary>
        private class OptimizerWrapper {
            private OptimizerDescriptor m_descr;

            public OptimizerWrapper(OptimizerDescriptor descr) {
                m_descr = descr;
            }

            public override string ToString() {
                return m_descr.Name;
            }

            public OptimizerDescriptor Descriptor => m_descr;
        }
    }
}
