namespace calnera.objectstoreui.tools
{

    partial class MoveToolOptionsBar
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_toolStrip = new BrowserControls.BrowserToolStrip();
            this.m_pickButton = new System.Windows.Forms.ToolStripButton();
            this.m_dropCopyButton = new System.Windows.Forms.ToolStripButton();
            this.m_dropButton = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.m_infoLabel = new System.Windows.Forms.ToolStripLabel();
            this.m_toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_toolStrip
            // 
            this.m_toolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.m_toolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.m_toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_pickButton,
            this.m_dropCopyButton,
            this.m_dropButton,
            this.m_toolStripSeparator,
            this.m_infoLabel});
            this.m_toolStrip.Location = new System.Drawing.Point(0, 0);
            this.m_toolStrip.Name = "m_toolStrip";
            this.m_toolStrip.Size = new System.Drawing.Size(333, 25);
            this.m_toolStrip.TabIndex = 0;
            this.m_toolStrip.Text = "toolStrip1";
            // 
            // m_pickButton
            // 
            this.m_pickButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_pickButton.Name = "m_pickButton";
            this.m_pickButton.Size = new System.Drawing.Size(129, 22);
            this.m_pickButton.Text = "Copy Selected Objects";
            this.m_pickButton.ToolTipText = "Copy selected objects";
            this.m_pickButton.Click += new System.EventHandler(this.OnPickClicked);
            // 
            // m_dropCopyButton
            // 
            this.m_dropCopyButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_dropCopyButton.Name = "m_dropCopyButton";
            this.m_dropCopyButton.Size = new System.Drawing.Size(39, 22);
            this.m_dropCopyButton.Text = "Paste";
            this.m_dropCopyButton.ToolTipText = "Paste the copied objects to the current location. \r\nThis will create duplicates." +
                "";
            this.m_dropCopyButton.Click += new System.EventHandler(this.OnCopyClicked);
            // 
            // m_dropButton
            // 
            this.m_dropButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_dropButton.Name = "m_dropButton";
            this.m_dropButton.Size = new System.Drawing.Size(69, 22);
            this.m_dropButton.Text = "Move Here";
            this.m_dropButton.ToolTipText = "Move the copied objects to the current location. ";
            this.m_dropButton.Click += new System.EventHandler(this.OnDropClicked);
            // 
            // m_toolStripSeparator
            // 
            this.m_toolStripSeparator.Name = "m_toolStripSeparator";
            this.m_toolStripSeparator.Size = new System.Drawing.Size(6, 25);
            // 
            // m_infoLabel
            // 
            this.m_infoLabel.Name = "m_infoLabel";
            this.m_infoLabel.Size = new System.Drawing.Size(56, 22);
            this.m_infoLabel.Text = "3 Objects";
            // 
            // MoveToolOptionsBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_toolStrip);
            this.Name = "MoveToolOptionsBar";
            this.Size = new System.Drawing.Size(333, 25);
            this.m_toolStrip.ResumeLayout(false);
            this.m_toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private BrowserControls.BrowserToolStrip m_toolStrip;
        private System.Windows.Forms.ToolStripButton m_pickButton;
        private System.Windows.Forms.ToolStripButton m_dropButton;
        private System.Windows.Forms.ToolStripButton m_dropCopyButton;
        private System.Windows.Forms.ToolStripLabel m_infoLabel;
        private System.Windows.Forms.ToolStripSeparator m_toolStripSeparator;
    }
}
