using System.Drawing;
using System.Windows.Forms;

namespace calnera.vision.ui.wpf.deprecated;

partial class OptionsPropertyView<T>
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private TableLayoutPanel m_layoutPanel;
    private Label m_propertyLabel;
    private BrowserControls.ComboBoxLight m_propertyContent;
    private CheckBox m_activeStateCheckBox;
    private CheckBox m_toolCheckBoxButton;
    private Button m_lockButton;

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
        this.m_activeStateCheckBox = new System.Windows.Forms.CheckBox();
        this.m_propertyLabel = new System.Windows.Forms.Label();
        this.m_propertyContent = new BrowserControls.ComboBoxLight();
        this.m_layoutPanel.SuspendLayout();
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
        this.m_layoutPanel.Controls.Add(this.m_activeStateCheckBox, 0, 0);
        this.m_layoutPanel.Controls.Add(this.m_propertyLabel, 1, 0);
        this.m_layoutPanel.Controls.Add(this.m_propertyContent, 2, 0);
        this.m_layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.m_layoutPanel.Location = new System.Drawing.Point(0, 0);
        this.m_layoutPanel.Name = "m_layoutPanel";
        this.m_layoutPanel.RowCount = 1;
        this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
        this.m_layoutPanel.Size = new System.Drawing.Size(281, 27);
        this.m_layoutPanel.TabIndex = 0;
        // 
        // m_lockButton
        // 
        this.m_lockButton.Dock = System.Windows.Forms.DockStyle.Fill;
        this.m_lockButton.Image = global::calnera.analysis.ui.Properties.Resources.Link;
        this.m_lockButton.Location = new System.Drawing.Point(253, 2);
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
        this.m_toolCheckBoxButton.Location = new System.Drawing.Point(229, 2);
        this.m_toolCheckBoxButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
        this.m_toolCheckBoxButton.MaximumSize = new System.Drawing.Size(22, 23);
        this.m_toolCheckBoxButton.MinimumSize = new System.Drawing.Size(22, 23);
        this.m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
        this.m_toolCheckBoxButton.Size = new System.Drawing.Size(22, 23);
        this.m_toolCheckBoxButton.TabIndex = 3;
        this.m_toolCheckBoxButton.UseVisualStyleBackColor = true;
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
        // m_propertyLabel
        // 
        this.m_propertyLabel.AutoSize = true;
        this.m_propertyLabel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.m_propertyLabel.Location = new System.Drawing.Point(22, 0);
        this.m_propertyLabel.Name = "m_propertyLabel";
        this.m_propertyLabel.Size = new System.Drawing.Size(77, 27);
        this.m_propertyLabel.TabIndex = 1;
        this.m_propertyLabel.Text = "Property Name";
        this.m_propertyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // m_propertyContent
        // 
        this.m_propertyContent.Dock = System.Windows.Forms.DockStyle.Fill;
        this.m_propertyContent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.m_propertyContent.FormattingEnabled = true;
        this.m_propertyContent.Location = new System.Drawing.Point(105, 3);
        this.m_propertyContent.Name = "m_propertyContent";
        this.m_propertyContent.Size = new System.Drawing.Size(121, 21);
        this.m_propertyContent.TabIndex = 2;
        this.m_propertyContent.SelectedIndexChanged += new System.EventHandler(this.m_propertyContent_SelectedIndexChanged);
        // 
        // OptionsPropertyView
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.AutoSize = true;
        this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.Controls.Add(this.m_layoutPanel);
        this.Margin = new System.Windows.Forms.Padding(0);
        this.Name = "OptionsPropertyView";
        this.Size = new System.Drawing.Size(281, 27);
        this.m_layoutPanel.ResumeLayout(false);
        this.m_layoutPanel.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion
}
