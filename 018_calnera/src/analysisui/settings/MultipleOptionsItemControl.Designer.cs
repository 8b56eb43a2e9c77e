// ReSharper disable once CheckNamespace
namespace calnera.analysisui.settings
{
    partial class MultipleOptionsItemControl<T>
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
            this.m_toolstrip = new BrowserControls.BrowserToolStrip();
            this.m_space = new System.Windows.Forms.ToolStripLabel();
            this.m_selectButton = new CustomToolStripDropDownButton();
            this.m_removeButton = new System.Windows.Forms.ToolStripButton();
            this.m_removeSpace = new System.Windows.Forms.ToolStripLabel();
            this.m_toolstrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_toolstrip
            // 
            this.m_toolstrip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_toolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_toolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_space,
            this.m_selectButton,
            this.m_removeButton,
            this.m_removeSpace});
            this.m_toolstrip.Location = new System.Drawing.Point(0, 0);
            this.m_toolstrip.Name = "m_toolstrip";
            this.m_toolstrip.Padding = new System.Windows.Forms.Padding(0);
            this.m_toolstrip.Size = new System.Drawing.Size(170, 25);
            this.m_toolstrip.TabIndex = 4;
            this.m_toolstrip.Text = "browserToolStrip1";
            // 
            // m_space
            // 
            this.m_space.AutoSize = false;
            this.m_space.Name = "m_space";
            this.m_space.Size = new System.Drawing.Size(0, 22);
            // 
            // m_selectButton
            // 
            this.m_selectButton.BackColor = System.Drawing.SystemColors.ControlLight;
            this.m_selectButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_selectButton.Name = "m_selectButton";
            this.m_selectButton.Size = new System.Drawing.Size(89, 22);
            this.m_selectButton.Text = "[select input]";
            this.m_selectButton.ToolTipText = "Select input";
            this.m_selectButton.DropDownOpening += new System.EventHandler(this.m_selectButton_DropDownOpening);
            // 
            // m_removeButton
            // 
            this.m_removeButton.AutoSize = false;
            this.m_removeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_removeButton.Image = calnera.analysisui.Resources.OperationPartResources.remove_16;
            this.m_removeButton.Margin = new System.Windows.Forms.Padding(1, 1, 0, 2);
            this.m_removeButton.Name = "m_removeButton";
            this.m_removeButton.Size = new System.Drawing.Size(23, 22);
            this.m_removeButton.Text = "Remove input";
            this.m_removeButton.Click += new System.EventHandler(this.m_removeButton_Click);
            // 
            // m_removeSpace
            // 
            this.m_removeSpace.AutoSize = false;
            this.m_removeSpace.Margin = new System.Windows.Forms.Padding(1, 1, 0, 2);
            this.m_removeSpace.Name = "m_removeSpace";
            this.m_removeSpace.Size = new System.Drawing.Size(23, 22);
            // 
            // InputItemControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_toolstrip);
            this.Name = "InputItemControl";
            this.Size = new System.Drawing.Size(170, 25);
            this.m_toolstrip.ResumeLayout(false);
            this.m_toolstrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private BrowserControls.BrowserToolStrip m_toolstrip;
        private System.Windows.Forms.ToolStripDropDownButton m_selectButton;
        private System.Windows.Forms.ToolStripLabel m_space;
        private System.Windows.Forms.ToolStripButton m_removeButton;
        private System.Windows.Forms.ToolStripLabel m_removeSpace;
    }
}
