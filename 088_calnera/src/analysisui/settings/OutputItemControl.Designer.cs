using BrowserControls;

namespace calnera.analysisui.settings
{
    partial class OutputItemControl
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_removeButton = new System.Windows.Forms.ToolStripButton();
            this.m_removeSpace = new System.Windows.Forms.ToolStripLabel();
            this.m_space = new System.Windows.Forms.ToolStripLabel();
            this.m_activeSpace = new System.Windows.Forms.Label();
            this.m_activeCheckBox = new System.Windows.Forms.CheckBox();
            this.m_colorButton = new calnera.analysisui.settings.OutputItemControl.SelectableToolStripButton();
            this.m_resetButton = new System.Windows.Forms.ToolStripButton();
            this.layout = new System.Windows.Forms.TableLayoutPanel();
            this.m_outputTextBox = new AutoSubmitTextBox();
            this.m_ts1 = new BrowserControls.BrowserToolStrip();
            this.m_ts2 = new BrowserControls.BrowserToolStrip();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.layout.SuspendLayout();
            this.m_ts1.SuspendLayout();
            this.m_ts2.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_removeButton
            // 
            this.m_removeButton.AutoSize = false;
            this.m_removeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_removeButton.Image = Resources.OperationPartResources.remove_16;
            this.m_removeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_removeButton.Name = "m_removeButton";
            this.m_removeButton.Size = new System.Drawing.Size(23, 22);
            this.m_removeButton.Text = "Remove output";
            this.m_removeButton.Click += new System.EventHandler(this.m_removeButton_Click);
            // 
            // m_removeSpace
            // 
            this.m_removeSpace.AutoSize = false;
            this.m_removeSpace.Name = "m_removeSpace";
            this.m_removeSpace.Size = new System.Drawing.Size(23, 22);
            // 
            // m_space
            // 
            this.m_space.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_space.Name = "m_space";
            this.m_space.Size = new System.Drawing.Size(0, 22);
            // 
            // m_activeSpace
            // 
            this.m_activeSpace.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_activeSpace.Location = new System.Drawing.Point(3, 0);
            this.m_activeSpace.Name = "m_activeSpace";
            this.m_activeSpace.Size = new System.Drawing.Size(15, 27);
            this.m_activeSpace.TabIndex = 5;
            // 
            // m_activeCheckBox
            // 
            this.m_activeCheckBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_activeCheckBox.Location = new System.Drawing.Point(24, 3);
            this.m_activeCheckBox.Name = "m_activeCheckBox";
            this.m_activeCheckBox.Size = new System.Drawing.Size(15, 21);
            this.m_activeCheckBox.TabIndex = 6;
            this.m_toolTip.SetToolTip(this.m_activeCheckBox, "Enable this output.");
            this.m_activeCheckBox.UseVisualStyleBackColor = true;
            this.m_activeCheckBox.CheckedChanged += new System.EventHandler(this.m_activeCheckBox_CheckedChanged);
            // 
            // m_colorButton
            // 
            this.m_colorButton.AutoSize = false;
            this.m_colorButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_colorButton.Name = "m_colorButton";
            this.m_colorButton.Size = new System.Drawing.Size(22, 22);
            this.m_colorButton.Text = "Change color";
            this.m_colorButton.Click += new System.EventHandler(this.m_colorButton_Click);
            // 
            // m_resetButton
            // 
            this.m_resetButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_resetButton.Image = Resources.OperationPartResources.icon_reset;
            this.m_resetButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_resetButton.Name = "m_resetButton";
            this.m_resetButton.Size = new System.Drawing.Size(23, 22);
            this.m_resetButton.Text = "Reset to auto-generated name";
            this.m_resetButton.Click += new System.EventHandler(this.m_resetButton_Click);
            // 
            // layout
            // 
            this.layout.AutoSize = true;
            this.layout.ColumnCount = 5;
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layout.Controls.Add(this.m_activeSpace, 0, 0);
            this.layout.Controls.Add(this.m_activeCheckBox, 1, 0);
            this.layout.Controls.Add(this.m_ts1, 2, 0);
            this.layout.Controls.Add(this.m_outputTextBox, 3, 0);
            this.layout.Controls.Add(this.m_ts2, 4, 0);
            this.layout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layout.Location = new System.Drawing.Point(0, 0);
            this.layout.Name = "layout";
            this.layout.RowCount = 1;
            this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layout.Size = new System.Drawing.Size(178, 27);
            this.layout.TabIndex = 7;
            // 
            // m_outputTextBox
            // 
            this.m_outputTextBox.AcceptsReturn = true;
            this.m_outputTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_outputTextBox.Location = new System.Drawing.Point(69, 3);
            this.m_outputTextBox.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.m_outputTextBox.MaximumSize = new System.Drawing.Size(0, 21);
            this.m_outputTextBox.MinimumSize = new System.Drawing.Size(4, 21);
            this.m_outputTextBox.Name = "m_outputTextBox";
            this.m_outputTextBox.Size = new System.Drawing.Size(4, 21);
            this.m_outputTextBox.TabIndex = 9;
            this.m_outputTextBox.TimeInMilliSecondsForEvent = 1000;
            this.m_outputTextBox.TextSubmitted += new System.EventHandler(this.m_outputTextBox_TextSubmitted);
            // 
            // m_ts1
            // 
            this.m_ts1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ts1.Dock = System.Windows.Forms.DockStyle.None;
            this.m_ts1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_ts1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_space,
            this.m_colorButton});
            this.m_ts1.Location = new System.Drawing.Point(42, 1);
            this.m_ts1.Name = "m_ts1";
            this.m_ts1.Padding = new System.Windows.Forms.Padding(0);
            this.m_ts1.Size = new System.Drawing.Size(24, 25);
            this.m_ts1.TabIndex = 7;
            // 
            // m_ts2
            // 
            this.m_ts2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ts2.Dock = System.Windows.Forms.DockStyle.None;
            this.m_ts2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_ts2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_resetButton,
            this.m_removeButton,
            this.m_removeSpace});
            this.m_ts2.Location = new System.Drawing.Point(76, 1);
            this.m_ts2.Name = "m_ts2";
            this.m_ts2.Padding = new System.Windows.Forms.Padding(0);
            this.m_ts2.Size = new System.Drawing.Size(102, 25);
            this.m_ts2.TabIndex = 4;
            // 
            // OutputItemControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.layout);
            this.Name = "OutputItemControl";
            this.Size = new System.Drawing.Size(178, 27);
            this.layout.ResumeLayout(false);
            this.layout.PerformLayout();
            this.m_ts1.ResumeLayout(false);
            this.m_ts1.PerformLayout();
            this.m_ts2.ResumeLayout(false);
            this.m_ts2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private SelectableToolStripButton m_colorButton;
        private System.Windows.Forms.ToolStripButton m_resetButton;
        private BrowserToolStrip m_ts2;
        private System.Windows.Forms.ToolStripButton m_removeButton;
        private System.Windows.Forms.ToolStripLabel m_removeSpace;
        private System.Windows.Forms.ToolStripLabel m_space;
        private System.Windows.Forms.Label m_activeSpace;
        private System.Windows.Forms.CheckBox m_activeCheckBox;
        private System.Windows.Forms.TableLayoutPanel layout;
        private AutoSubmitTextBox m_outputTextBox;
        private BrowserToolStrip m_ts1;
        private System.Windows.Forms.ToolTip m_toolTip;

        private class SelectableToolStripButton : System.Windows.Forms.ToolStripButton
        {
            private bool m_selectable = true;

            public bool Selectable
            {
                get
                {
                    return m_selectable;
                }
                set
                {
                    m_selectable = value;
                    if (m_selectable)
                    {
                        AutoToolTip = true;
                        ToolTipText = this.Text;
                    }
                    else
                    {
                        AutoToolTip = false;
                        ToolTipText = null;
                    }
                }
            }

            public override bool CanSelect => Selectable && base.CanSelect;
        }
    }
}
