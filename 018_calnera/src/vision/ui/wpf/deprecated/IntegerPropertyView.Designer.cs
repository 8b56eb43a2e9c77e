using System;

namespace calnera.vision.ui.wpf.deprecated
{
    partial class IntegerPropertyView
    {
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
            this.m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_lockButton = new System.Windows.Forms.Button();
            this.m_toolCheckBoxButton = new System.Windows.Forms.CheckBox();
            this.m_propertyLabel = new System.Windows.Forms.Label();
            this.m_activeStateCheckBox = new System.Windows.Forms.CheckBox();
            this.m_propertyContent = new System.Windows.Forms.NumericUpDown();
            this.m_layoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_propertyContent)).BeginInit();
            this.SuspendLayout();
            // 
            // m_layoutPanel
            // 
            this.m_layoutPanel.AutoSize = true;
            this.m_layoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_layoutPanel.ColumnCount = 6;
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 4F));
            this.m_layoutPanel.Controls.Add(this.m_lockButton, 4, 0);
            this.m_layoutPanel.Controls.Add(this.m_toolCheckBoxButton, 3, 0);
            this.m_layoutPanel.Controls.Add(this.m_propertyLabel, 1, 0);
            this.m_layoutPanel.Controls.Add(this.m_activeStateCheckBox, 0, 0);
            this.m_layoutPanel.Controls.Add(this.m_propertyContent, 2, 0);
            this.m_layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_layoutPanel.Location = new System.Drawing.Point(0, 0);
            this.m_layoutPanel.Name = "m_layoutPanel";
            this.m_layoutPanel.RowCount = 1;
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layoutPanel.Size = new System.Drawing.Size(278, 27);
            this.m_layoutPanel.TabIndex = 0;
            // 
            // m_lockButton
            // 
            this.m_lockButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_lockButton.Image = global::calnera.analysis.ui.Properties.Resources.Link;
            this.m_lockButton.Location = new System.Drawing.Point(250, 2);
            this.m_lockButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_lockButton.MaximumSize = new System.Drawing.Size(22, 23);
            this.m_lockButton.MinimumSize = new System.Drawing.Size(22, 23);
            this.m_lockButton.Name = "m_lockButton";
            this.m_lockButton.Size = new System.Drawing.Size(22, 23);
            this.m_lockButton.TabIndex = 4;
            this.m_lockButton.UseVisualStyleBackColor = true;
            this.m_lockButton.Visible = false;
            // 
            // m_toolCheckBoxButton
            // 
            this.m_toolCheckBoxButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.m_toolCheckBoxButton.AutoSize = true;
            this.m_toolCheckBoxButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_toolCheckBoxButton.Image = global::calnera.analysis.ui.Properties.Resources.intensity_tool_icon_16;
            this.m_toolCheckBoxButton.Location = new System.Drawing.Point(226, 2);
            this.m_toolCheckBoxButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_toolCheckBoxButton.MaximumSize = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.MinimumSize = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
            this.m_toolCheckBoxButton.Size = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.TabIndex = 3;
            this.m_toolCheckBoxButton.UseVisualStyleBackColor = true;
            // 
            // m_propertyLabel
            // 
            this.m_propertyLabel.AutoSize = true;
            this.m_propertyLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_propertyLabel.Location = new System.Drawing.Point(22, 0);
            this.m_propertyLabel.Name = "m_propertyLabel";
            this.m_propertyLabel.Size = new System.Drawing.Size(75, 27);
            this.m_propertyLabel.TabIndex = 1;
            this.m_propertyLabel.Text = "Property Label";
            this.m_propertyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_activeStateCheckBox
            // 
            this.m_activeStateCheckBox.AutoSize = true;
            this.m_activeStateCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_activeStateCheckBox.Location = new System.Drawing.Point(3, 5);
            this.m_activeStateCheckBox.Margin = new System.Windows.Forms.Padding(3, 5, 0, 3);
            this.m_activeStateCheckBox.MaximumSize = new System.Drawing.Size(16, 0);
            this.m_activeStateCheckBox.Name = "m_activeStateCheckBox";
            this.m_activeStateCheckBox.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.m_activeStateCheckBox.Size = new System.Drawing.Size(16, 19);
            this.m_activeStateCheckBox.TabIndex = 0;
            this.m_activeStateCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_propertyContent
            // 
            this.m_propertyContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_propertyContent.Location = new System.Drawing.Point(103, 3);
            this.m_propertyContent.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.m_propertyContent.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            this.m_propertyContent.Name = "m_propertyContent";
            this.m_propertyContent.Size = new System.Drawing.Size(120, 20);
            this.m_propertyContent.TabIndex = 2;
            this.m_propertyContent.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_propertyContent.ValueChanged += new System.EventHandler(this.m_propertyContent_ValueChanged);
            // 
            // IntegerPropertyView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_layoutPanel);
            this.Name = "IntegerPropertyView";
            this.Size = new System.Drawing.Size(278, 27);
            this.m_layoutPanel.ResumeLayout(false);
            this.m_layoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_propertyContent)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_layoutPanel;
        private System.Windows.Forms.Label m_propertyLabel;
        private System.Windows.Forms.CheckBox m_toolCheckBoxButton;
        private System.Windows.Forms.Button m_lockButton;
        private System.Windows.Forms.CheckBox m_activeStateCheckBox;
        private System.Windows.Forms.NumericUpDown m_propertyContent;
    }
}
