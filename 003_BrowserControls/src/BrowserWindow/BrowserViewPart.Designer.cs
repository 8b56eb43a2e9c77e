using System.Windows.Forms;
using System.Drawing;

namespace BrowserControls.BrowserWindow
{
    partial class BrowserViewPart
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrowserViewPart));
            this.borderPanel1 = new BorderPanel();
            this.browserViewPartHeader1 = new BrowserViewPartHeader();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.SuspendLayout();
            // 
            // borderPanel1
            // 
            this.borderPanel1.BorderSides = BorderPanelSides.None;
            this.borderPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.borderPanel1.Location = new System.Drawing.Point(0, 45);
            this.borderPanel1.Name = "borderPanel1";
            this.borderPanel1.Size = new System.Drawing.Size(150, 105);
            this.borderPanel1.TabIndex = 1;
            // 
            // browserViewPartHeader1
            // 
            this.browserViewPartHeader1.AutoSize = true;
            this.browserViewPartHeader1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.browserViewPartHeader1.BackgroundImage = ((global::System.Drawing.Image)(resources.GetObject("browserViewPartHeader1.BackgroundImage")));
            this.browserViewPartHeader1.Dock = System.Windows.Forms.DockStyle.Top;
            this.browserViewPartHeader1.Location = new System.Drawing.Point(0, 0);
            this.browserViewPartHeader1.MinimumSize = new System.Drawing.Size(50, 20);
            this.browserViewPartHeader1.Name = "browserViewPartHeader1";
            this.browserViewPartHeader1.Size = new System.Drawing.Size(150, 20);
            this.browserViewPartHeader1.TabIndex = 0;
            this.browserViewPartHeader1.Text = "HeaderText";
            // 
            // toolStrip1
            // 
            this.toolStrip1.Location = new System.Drawing.Point(0, 20);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(150, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // BrowserViewPart
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.borderPanel1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.browserViewPartHeader1);
            this.Name = "BrowserViewPart";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private BrowserViewPartHeader browserViewPartHeader1;
        private BorderPanel borderPanel1;
        private System.Windows.Forms.ToolStrip toolStrip1;
    }
}
