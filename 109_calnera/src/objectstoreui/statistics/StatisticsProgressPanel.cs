/*
 * A status strip that docks to the bottom of its parent and shows a text label with a progress bar
 * on its right, below a one-pixel border line. The public properties pass straight through to the
 * child controls, which InitializeComponent must create before anything reads them.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.objectstoreui.statistics
{
    public class StatisticsProgressPanel : UserControl
    {
        private IContainer components;
        private Panel m_progressPanel;
        private Label m_statisticsInformation;
        private ProgressBar m_progressBar;
        private Panel panel1;

        public StatisticsProgressPanel()
        {
            InitializeComponent();
            // Docking to the bottom stretches the control across its parent's width, and the
            // left/right-anchored inner panels widen with it.
            this.Dock = DockStyle.Bottom;
        }

        /// <summary>
        /// Sets or gets the text of the statistics information.
        /// </summary>
        public string StatisticsInformationText
        {
            get
            {
                return m_statisticsInformation.Text;
            }
            set
            {
                m_statisticsInformation.Text = value;
            }
        }

        /// <summary>
        /// Enables or disables the progress bar.
        /// </summary>
        public bool IsProgressBarVisible
        {
            get
            {
                return m_progressBar.Visible;
            }
            set
            {
                m_progressBar.Visible = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the progress bar.
        /// </summary>
        public int ProgressBarValue
        {
            get
            {
                return m_progressBar.Value;
            }
            set
            {
                // ProgressBar throws ArgumentOutOfRangeException for values outside its
                // Minimum..Maximum range, which defaults to 0..100.
                m_progressBar.Value = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The bar starts at x=-53 with width 152, so its right edge sits at 99 inside the 100-wide
        /// panel and stays pinned right as the panel grows.
        /// </summary>
        private void InitializeComponent()
        {
            m_progressPanel = new Panel();
            m_statisticsInformation = new Label();
            m_progressBar = new ProgressBar();
            panel1 = new Panel();
            m_progressPanel.SuspendLayout();
            SuspendLayout();
            // 
            // m_progressPanel
            // 
            m_progressPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_progressPanel.Controls.Add(m_statisticsInformation);
            m_progressPanel.Controls.Add(m_progressBar);
            m_progressPanel.Location = new Point(0, 1);
            m_progressPanel.Name = "m_progressPanel";
            m_progressPanel.Size = new Size(100, 17);
            m_progressPanel.TabIndex = 5;
            // 
            // m_statisticsInformation
            // 
            m_statisticsInformation.AutoSize = true;
            m_statisticsInformation.Location = new Point(2, 1);
            m_statisticsInformation.Name = "m_statisticsInformation";
            m_statisticsInformation.Size = new Size(26, 13);
            m_statisticsInformation.TabIndex = 1;
            m_statisticsInformation.Text = "X: 0";
            // 
            // m_progressBar
            // 
            m_progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            m_progressBar.Location = new Point(-53, 1);
            m_progressBar.Name = "m_progressBar";
            m_progressBar.Size = new Size(152, 15);
            m_progressBar.TabIndex = 0;
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BackColor = SystemColors.ActiveBorder;
            panel1.Location = new Point(0, 0);
            panel1.Margin = new Padding(0);
            panel1.Name = "panel1";
            panel1.Size = new Size(100, 1);
            panel1.TabIndex = 3;
            // 
            // StatisticsProgressPanel
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(panel1);
            Controls.Add(m_progressPanel);
            Margin = new Padding(0);
            MinimumSize = new Size(100, 0);
            Name = "StatisticsProgressPanel";
            Size = new Size(103, 17);
            m_progressPanel.ResumeLayout(false);
            m_progressPanel.PerformLayout();
            ResumeLayout(false);
        }
    }
}
