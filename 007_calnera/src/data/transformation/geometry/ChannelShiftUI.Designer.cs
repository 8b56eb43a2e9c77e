namespace calnera.data.transformation.geometry
{
    partial class ChannelShiftUI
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
            this.components = new System.ComponentModel.Container();
            this.m_channelControlsPanel = new System.Windows.Forms.Panel();
            this.m_croppingComboBox = new BrowserControls.SafeComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_channelControlsPanel
            // 
            this.m_channelControlsPanel.AutoSize = true;
            this.m_channelControlsPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_channelControlsPanel.Location = new System.Drawing.Point(0, 42);
            this.m_channelControlsPanel.MinimumSize = new System.Drawing.Size(300, 50);
            this.m_channelControlsPanel.Name = "m_channelControlsPanel";
            this.m_channelControlsPanel.Size = new System.Drawing.Size(302, 50);
            this.m_channelControlsPanel.TabIndex = 1;
            // 
            // m_croppingComboBox
            // 
            this.m_croppingComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_croppingComboBox.FormattingEnabled = true;
            this.m_croppingComboBox.Location = new System.Drawing.Point(103, 3);
            this.m_croppingComboBox.Name = "m_croppingComboBox";
            this.m_croppingComboBox.Size = new System.Drawing.Size(164, 21);
            this.m_croppingComboBox.TabIndex = 1;
            this.m_toolTip.SetToolTip(this.m_croppingComboBox, "This control allows you to select how to crop the image data after the shifts of the channels have been performed.");
            this.m_croppingComboBox.SelectedIndexChanged += new System.EventHandler(this.croppingChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(49, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Cropping";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_croppingComboBox);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(302, 42);
            this.panel1.TabIndex = 0;
            // 
            // ChannelShiftUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.m_channelControlsPanel);
            this.Controls.Add(this.panel1);
            this.Name = "ChannelShiftUI";
            this.Size = new System.Drawing.Size(302, 153);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Panel m_channelControlsPanel;
        private BrowserControls.SafeComboBox m_croppingComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolTip m_toolTip;
    }
}
