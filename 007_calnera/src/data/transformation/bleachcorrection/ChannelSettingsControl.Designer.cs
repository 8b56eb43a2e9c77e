using calnera.data.transformation.bleachcorrection;
namespace calnera.data.transformation.bleachcorrection
{
    public class ChannelSettingsControl : System.Windows.Forms.UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox[] m_params;
        private System.Windows.Forms.TextBox m_threshold;
        private System.Windows.Forms.Button m_editButton;
        private BrowserControls.SegmentedControl.SegmentedControl m_actions;
        private System.Windows.Forms.Label m_actionLabel;
        private System.Windows.Forms.Label m_thresholdLabel;
        private System.Windows.Forms.Label m_paramLabel;
        private System.Windows.Forms.TableLayoutPanel m_tablelayout;

        /// <summary>
        /// Constructor
        /// </summary>
        public ChannelSettingsControl()
        {
            InitializeComponent();
        }

        #region Getter
        /// <summary>
        /// Getter for the actions.
        /// </summary>
        public BrowserControls.SegmentedControl.SegmentedControl Actions{
            get { return m_actions; }
        }

        /// <summary>
        /// Getter for the threshold.
        /// </summary>
        public System.Windows.Forms.TextBox Threshold
        {
            get { return m_threshold; }
        }

        /// <summary>
        /// Getter for the edit button.
        /// </summary>
        public System.Windows.Forms.Button EditButton
        {
            get { return m_editButton; }
        }

        /// <summary>
        /// Getter for the params.
        /// </summary>
        public System.Windows.Forms.TextBox[] Params{
            get { return m_params; }
        }
        #endregion
        #region Setter
        /// <summary>
        /// Sets the threshold visibility.
        /// </summary>
        public void SetThresholdVisible(bool visible)
        {
            m_thresholdLabel.Visible = visible;
            m_threshold.Visible = visible;
        }

        /// <summary>
        /// Sets the edit visibility.
        /// </summary>
        public void SetParamsVisible(bool visible)
        {
            m_paramLabel.Visible= visible;
            m_editButton.Visible = visible;
        }
        #endregion

        #region Event Handler

        private void m_threshold_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Enter)
            {
                this.Validate();
            }
        }
        #endregion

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_tablelayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_threshold = new System.Windows.Forms.TextBox();
            this.m_actionLabel = new System.Windows.Forms.Label();
            this.m_thresholdLabel = new System.Windows.Forms.Label();
            this.m_paramLabel = new System.Windows.Forms.Label();
            this.m_actions = new BrowserControls.SegmentedControl.SegmentedControl();
            this.m_editButton = new System.Windows.Forms.Button();
            System.Windows.Forms.Label header = new System.Windows.Forms.Label();
            this.m_tablelayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tablelayout
            // 
            this.m_tablelayout.AutoSize = true;
            this.m_tablelayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tablelayout.ColumnCount = 2;
            this.m_tablelayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.m_tablelayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tablelayout.Controls.Add(this.m_threshold, 1, 2);
            this.m_tablelayout.Controls.Add(this.m_actionLabel, 0, 1);
            this.m_tablelayout.Controls.Add(this.m_thresholdLabel, 0, 2);
            this.m_tablelayout.Controls.Add(this.m_paramLabel, 0, 3);
            this.m_tablelayout.Controls.Add(this.m_actions, 1, 1);
            this.m_tablelayout.Controls.Add(this.m_editButton, 1, 3);
            this.m_tablelayout.Controls.Add(header, 0, 0);
            this.m_tablelayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tablelayout.Location = new System.Drawing.Point(0, 0);
            this.m_tablelayout.Name = "m_tablelayout";
            this.m_tablelayout.RowCount = 4;
            this.m_tablelayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.m_tablelayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.m_tablelayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.m_tablelayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.m_tablelayout.Size = new System.Drawing.Size(300, 93);
            this.m_tablelayout.TabIndex = 1;
            // 
            // m_threshold
            // 
            this.m_threshold.AcceptsReturn = true;
            this.m_threshold.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_threshold.Location = new System.Drawing.Point(103, 45);
            this.m_threshold.Name = "m_threshold";
            this.m_threshold.Size = new System.Drawing.Size(180, 20);
            this.m_threshold.TabIndex = 5;
            this.m_threshold.KeyDown += m_threshold_KeyDown;
            // 
            // m_actionLabel
            // 
            this.m_actionLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_actionLabel.AutoSize = true;
            this.m_actionLabel.Location = new System.Drawing.Point(57, 22);
            this.m_actionLabel.Name = "m_actionLabel";
            this.m_actionLabel.Size = new System.Drawing.Size(40, 13);
            this.m_actionLabel.TabIndex = 4;
            this.m_actionLabel.Text = "Action:";
            // 
            // m_thresholdLabel
            // 
            this.m_thresholdLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_thresholdLabel.AutoSize = true;
            this.m_thresholdLabel.Location = new System.Drawing.Point(40, 48);
            this.m_thresholdLabel.Name = "m_thresholdLabel";
            this.m_thresholdLabel.Size = new System.Drawing.Size(57, 13);
            this.m_thresholdLabel.TabIndex = 4;
            this.m_thresholdLabel.Text = "Threshold:";
            // 
            // m_paramLabel
            // 
            this.m_paramLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_paramLabel.AutoSize = true;
            this.m_paramLabel.Location = new System.Drawing.Point(8, 74);
            this.m_paramLabel.Name = "m_paramLabel";
            this.m_paramLabel.Size = new System.Drawing.Size(89, 13);
            this.m_paramLabel.TabIndex = 4;
            this.m_paramLabel.Text = "Fitting Parameter:";
            // 
            // m_actions
            // 
            this.m_actions.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_actions.Centered = false;
            this.m_actions.Location = new System.Drawing.Point(103, 19);
            this.m_actions.Name = "m_actions";
            this.m_actions.Segments.Add(new BrowserControls.SegmentedControl.Segment
            {
                Label = "Correct",
                Width = 60
            });
            this.m_actions.Segments.Add(new BrowserControls.SegmentedControl.Segment
            {
                Label = "Keep",
                Width = 60
            });
            this.m_actions.Segments.Add(new BrowserControls.SegmentedControl.Segment
            {
                Label = "Skip",
                Width = 60
            });
            this.m_actions.SelectedIndex = 0;
            this.m_actions.Size = new System.Drawing.Size(194, 20);
            this.m_actions.TabIndex = 11;
            this.m_actions.Text = "m_action";
            // 
            // m_editButton
            // 
            this.m_editButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_editButton.Location = new System.Drawing.Point(103, 69);
            this.m_editButton.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.m_editButton.Name = "m_editButton";
            this.m_editButton.Size = new System.Drawing.Size(70, 23);
            this.m_editButton.TabIndex = 9;
            this.m_editButton.Text = "Edit...";
            this.m_editButton.UseVisualStyleBackColor = true;
            // 
            // header
            // 
            header.AutoSize = true;
            this.m_tablelayout.SetColumnSpan(header, 2);
            header.Location = new System.Drawing.Point(3, 0);
            header.Name = "header";
            header.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            header.Size = new System.Drawing.Size(117, 16);
            header.TabIndex = 12;
            header.Text = "Edit selected channels:";
            // 
            // ChannelSettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_tablelayout);
            this.MinimumSize = new System.Drawing.Size(300, 93);
            this.Name = "ChannelSettingsControl";
            this.Size = new System.Drawing.Size(300, 93);
            this.m_tablelayout.ResumeLayout(false);
            this.m_tablelayout.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
