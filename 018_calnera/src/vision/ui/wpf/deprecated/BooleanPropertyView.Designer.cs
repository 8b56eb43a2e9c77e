using System.Drawing;
using System.Windows.Forms;
using calnera.analysis.ui.Properties;

namespace calnera.vision.ui.wpf.deprecated;

partial class BooleanPropertyView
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
        m_propertyContent = new CheckBox();
        m_layoutPanel = new TableLayoutPanel();
        m_lockButton = new Button();
        m_toolCheckBoxButton = new CheckBox();
        m_layoutPanel.SuspendLayout();
        SuspendLayout();
        // 
        // m_propertyContent
        // 
        m_propertyContent.AutoSize = true;
        m_propertyContent.Dock = DockStyle.Fill;
        m_propertyContent.Location = new Point(3, 3);
        m_propertyContent.Name = "m_propertyContent";
        m_propertyContent.Padding = new Padding(3, 0, 0, 0);
        m_propertyContent.Size = new System.Drawing.Size(110, 21);
        m_propertyContent.TabIndex = 0;
        m_propertyContent.Text = "Boolean Property";
        m_propertyContent.UseVisualStyleBackColor = true;
        m_propertyContent.CheckedChanged += m_propertyContent_CheckedChanged;
        // 
        // m_layoutPanel
        // 
        m_layoutPanel.Controls.Add(m_lockButton, 2, 0);
        m_layoutPanel.Controls.Add(m_toolCheckBoxButton, 1, 0);
        m_layoutPanel.Controls.Add(m_propertyContent, 0, 0);
        m_layoutPanel.AutoSize = true;
        m_layoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        m_layoutPanel.ColumnCount = 4;
        m_layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
        m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
        m_layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 4F));
        m_layoutPanel.Dock = DockStyle.Fill;
        m_layoutPanel.Location = new Point(0, 0);
        m_layoutPanel.Name = "m_layoutPanel";
        m_layoutPanel.RowCount = 1;
        m_layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
        m_layoutPanel.Size = new Size(168, 27);
        m_layoutPanel.TabIndex = 0;
        // 
        // m_lockButton
        // 
        m_lockButton.Dock = DockStyle.Fill;
        m_lockButton.Image = calnera.analysis.ui.Properties.Resources.Link;
        m_lockButton.Location = new Point(140, 2);
        m_lockButton.Margin = new Padding(0, 2, 2, 3);
        m_lockButton.MaximumSize = new Size(22, 23);
        m_lockButton.MinimumSize = new Size(22, 23);
        m_lockButton.Name = "m_lockButton";
        m_lockButton.Size = new Size(22, 23);
        m_lockButton.TabIndex = 2;
        m_lockButton.UseVisualStyleBackColor = true;
        m_lockButton.Visible = false;
        // 
        // m_toolCheckBoxButton
        // 
        m_toolCheckBoxButton.Appearance = Appearance.Button;
        m_toolCheckBoxButton.AutoSize = true;
        m_toolCheckBoxButton.Dock = DockStyle.Fill;
        m_toolCheckBoxButton.Image = calnera.analysis.ui.Properties.Resources.intensity_tool_icon_16;
        m_toolCheckBoxButton.Location = new Point(116, 2);
        m_toolCheckBoxButton.Margin = new Padding(0, 2, 2, 3);
        m_toolCheckBoxButton.MaximumSize = new Size(22, 23);
        m_toolCheckBoxButton.MinimumSize = new Size(22, 23);
        m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
        m_toolCheckBoxButton.Size = new Size(22, 23);
        m_toolCheckBoxButton.TabIndex = 1;
        m_toolCheckBoxButton.UseVisualStyleBackColor = true;
        // 
        // BooleanPropertyView
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        Controls.Add(m_layoutPanel);
        Margin = new Padding(0);
        Name = "BooleanPropertyView";
        Size = new System.Drawing.Size(168, 27);
        m_layoutPanel.ResumeLayout(false);
        m_layoutPanel.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion

    private System.Windows.Forms.CheckBox m_propertyContent;
    private TableLayoutPanel m_layoutPanel;
    private CheckBox m_toolCheckBoxButton;
    private Button m_lockButton;
}
